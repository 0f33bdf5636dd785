/*
 * Contract for adding answers and fetching them by question, as a batch keyed by question id, or
 * only the correct ones; lookups take an optional context, defaulting to null.
 */
using System;
using System.Collections.Generic;
using Catel.IoC;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;

namespace Dorleria.NetExam.Service
{
    public interface IAnswerService
    {
        void AddAnswer(Answer answer);
        IEnumerable<Answer> GetAnswersByQuestionId(Guid questionId, INetExamDbContext context = null);
        IEnumerable<Answer> GetCorrectAnswerByQuestion(Guid questionId);

        IDictionary<Guid, IEnumerable<Answer>> GetAnswersByQuestionsId(IList<Guid> questionIds,
            INetExamDbContext context = null);
    }
}
