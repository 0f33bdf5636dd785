/*
 * Looks up question categories across two stores, querying the official database first and using
 * the user database as a fallback or an extra source. Lookups by question id find the question the
 * same way, then reuse the category lookup with the same optional context. Student-category
 * lookups map a number to a ticket category through the student category service and read only
 * official data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;

namespace Dorleria.NetExam.Service
{
    public class QuestionCategoryService : IQuestionCategoryService
    {
        private readonly IOfficialDbService _officialDbService;
        private readonly IUserDbService _userDbService;
        private readonly IStudentCategoryService _studentCategoryService;

        public QuestionCategoryService(IOfficialDbService officialDbService, IUserDbService userDbService, IStudentCategoryService studentCategoryService)
        {
            _officialDbService = officialDbService;
            _userDbService = userDbService;
            _studentCategoryService = studentCategoryService;
        }

        /// <summary>
        /// Only official categories that have at least one question are returned, sorted by
        /// Ordinal. The question query runs once per category, and the sequence is lazy, so this
        /// work repeats each time the result is enumerated.
        /// </summary>
        public IEnumerable<QuestionCategory> GetQuestionCategories()
        {
            return _officialDbService.GetQuestionCategories().Where(w => _officialDbService.GetQuestionsByQuestionCategoryId(w.Id).Any()).OrderBy(o => o.Ordinal);
        }

        public IEnumerable<QuestionCategory> GetQuestionCategories(IEnumerable<Guid> questionCategoriesId)
        {
            // The ids are copied to a list so they are enumerated only once and can be checked
            // with Contains against the user categories.
            var questionCategorieList = questionCategoriesId.ToList();
            var questionCategories = _officialDbService.GetQuestionCategories(questionCategorieList).ToList();
            // User-store matches are appended after the official ones.
            questionCategories.AddRange(_userDbService.SelectQuestionCategories().Where(w => questionCategorieList.Contains(w.Id)).ToList());
            return questionCategories;
        }

        public IEnumerable<QuestionCategory> GetQuestionCategoriesByTicketCategories(IList<Guid> ticketCategoriesIds)
        {
            return _officialDbService.GetQuestionCategoriesByTicketCategories(ticketCategoriesIds);
        }

        public QuestionCategory GetQuestionCategoryById(Guid questionCategoryId, INetExamDbContext context = null)
        {
            var questionCategory = _officialDbService.GetQuestionCategoryById(questionCategoryId);
            // If the official store has no match, the user store is searched through the given
            // context. Null means neither store has the id.
            if (questionCategory == null)
                questionCategory = _userDbService.SelectQuestionCategories(context).FirstOrDefault(w => w.Id == questionCategoryId);
            return questionCategory;
        }

        public QuestionCategory GetQuestionCategoryByQuestionId(Guid questionId, INetExamDbContext context = null)
        {
            var question = _officialDbService.GetQuestionById(questionId);
            if (question == null)
                question = _userDbService.SelectQuestions(context).FirstOrDefault(q => q.Id == questionId);
            // Null is returned when neither store has the question or when the question has no
            // category.
            if (question != null && question.CategoryId.HasValue)
            {
                return GetQuestionCategoryById(question.CategoryId.Value, context);
            }
            return null;
        }

        public IEnumerable<QuestionCategory> GetQuestionCategoriesByStudentCategory(int studentCategoryNum)
        {
            var studentCategory = _studentCategoryService.GetStudentCategory(studentCategoryNum);
            // Only the official store is searched for this ticket category.
            return _officialDbService.GetQuestionCategoriesByTicketCategories(new[]{ studentCategory.TicketCategoryId });
        }
    }
}
