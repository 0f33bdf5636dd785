/*
 * Declares question lookups, conversion of Question entities to QuestionContract, random question
 * selection with an exclusion list, removal and SaveChanges. Several lookups accept an optional
 * INetExamDbContext that defaults to null.
 */
using System;
using System.Collections.Generic;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.Service
{
    public interface IQuestionService
    {
        IEnumerable<Answer> GetCopyAnswersByQuestionId(Guid questionId);
        Question GetLinkQuestionTo(Question question);
        Question GetQuestionById(Guid qId, INetExamDbContext context = null);
        /// <summary>
        /// The result is keyed by Guid, which is the same dictionary shape that
        /// ITicketService.ExtractTicketName accepts alongside exam-student rows.
        /// </summary>
        IDictionary<Guid, Question> GetQuestionDictByExamStudents(List<ExamStudent> examStudents);
        IEnumerable<Question> GetQuestionsByIds(IList<Guid> questionsIds, INetExamDbContext context = null);
        IEnumerable<Question> GetQuestionsByQuestionCategoryId(Guid id);
        IEnumerable<Question> GetQuestionsByQuestionCategoryAndTicketCategory(Guid questionCategoryId, Guid ticketCategoryId);
        IEnumerable<QuestionContract> GetQuestionsByTheme(Guid? ticketCategoryId, Guid questionCategoryId, INetExamDbContext context = null);
        /// <summary>
        /// Overloads are resolved by the second argument. An int ticket number or a Guid ticket id
        /// selects a form that returns contracts. A call with a single Guid, such as
        /// GetQuestionsByTicketId(id), binds to the last form and yields Question entities, not
        /// QuestionContract.
        /// </summary>
        IEnumerable<QuestionContract> GetQuestionsByTicketId(Guid ticketCategoryId, int ticketNumber, INetExamDbContext context = null);
        IEnumerable<QuestionContract> GetQuestionsByTicketId(Guid ticketCategoryId, Guid ticketId, INetExamDbContext context = null);
        IEnumerable<Question> GetQuestionsByTicketId(Guid ticketId, INetExamDbContext context = null);
        /// <summary>
        /// ticketsExclude is passed by ref, so the method may replace the caller's list reference,
        /// not only change its contents.
        /// </summary>
        IEnumerable<QuestionContract> GetRandomQuestions(Guid categoryId, ref IList<Guid> ticketsExclude, bool shuffleAnswers, INetExamDbContext context = null);
        /// <summary>
        /// QuestionToQuestionContract(q) and QuestionToQuestionContract(q, true) both bind here. A
        /// bool does not convert to the int ticketNum, and the overload below requires a context.
        /// </summary>
        QuestionContract QuestionToQuestionContract(Question question, bool shuffleAnswers = false);
        QuestionContract QuestionToQuestionContract(Question question, bool shuffleAnswers, INetExamDbContext context);
        QuestionContract QuestionToQuestionContract(Question question, int ticketNum, bool shuffleAnswers = false, INetExamDbContext context = null);
        void RemoveQuestion(Question qsn);
        void SaveChanges();
    }
}
