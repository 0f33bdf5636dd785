/*
 * Reads answers from two stores, the official database and the user database, and writes new
 * answers only to the user database. Single-question lookups prefer official answers and fall back
 * to user ones. Batch lookups merge both stores into one dictionary keyed by question id. The
 * optional context is passed only to the user-database queries.
 */
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorleria.NetExam.Service
{
    public class AnswerService : IAnswerService
    {
        private readonly IOfficialDbService _officialDbService;
        private readonly IUserDbService _userDbService;

        public AnswerService(IUserDbService userDbService, IOfficialDbService officialDbService)
        {
            _userDbService = userDbService;
            _officialDbService = officialDbService;
        }

        public void AddAnswer(Answer answer)
        {
            _userDbService.AddAnswer(answer);
        }

        /// <summary>
        /// Answers for one question never mix the two stores: user answers are read only when the
        /// official store returns none.
        /// </summary>
        public IEnumerable<Answer> GetAnswersByQuestionId(Guid questionId, INetExamDbContext context = null)
        {
            var res = _officialDbService.GetAnswersByQuestionId(questionId).ToList();
            if (!res.Any())
                res = _userDbService.SelectAnswers(context).Where(a => a.QuestionId == questionId).ToList();

            return res;
        }

        /// <summary>
        /// User answers are grouped by QuestionId so that they match the shape of the official
        /// result before the merge.
        /// </summary>
        public IDictionary<Guid, IEnumerable<Answer>> GetAnswersByQuestionsId(IList<Guid> questionIds, INetExamDbContext context = null)
        {
            var official = _officialDbService.GetAnswersByQuestionsId(questionIds);
            var user = _userDbService.SelectAnswers(context)
                .Where(a => questionIds.Contains(a.QuestionId))
                .GroupBy(g => g.QuestionId)
                .ToDictionary(
                    d => d.Key,
                    d => d.Select(s => s));
            // If a question id is present in both sources, ToDictionary throws ArgumentException.
            // Official ids {A} and user ids {B} merge into {A, B}, but official {A} with user {A}
            // fails.
            var mergedAnwswersByQuestionIds = new Dictionary<Guid, IEnumerable<Answer>>(official.Concat(user).ToDictionary(x => x.Key, x => x.Value));
            return mergedAnwswersByQuestionIds;
        }

        /// <summary>
        /// Goes through the single-question path, so the official-first fallback applies, and no
        /// context is passed.
        /// </summary>
        public IEnumerable<Answer> GetCorrectAnswerByQuestion(Guid questionId) =>
            GetAnswersByQuestionId(questionId).Where(a => a.IsCorrect);
    }
}
