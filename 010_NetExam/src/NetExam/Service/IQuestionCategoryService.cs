/*
 * Declares question category lookups: all categories, a Guid subset, those linked to ticket
 * categories, one category by its own Guid or a question Guid, and those for a student category
 * number. Only the two single-item lookups accept an optional database context, which defaults to
 * null.
 */
using System;
using System.Collections.Generic;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;

namespace Dorleria.NetExam.Service
{
    public interface IQuestionCategoryService
    {
        IEnumerable<QuestionCategory> GetQuestionCategories();
        IEnumerable<QuestionCategory> GetQuestionCategories(IEnumerable<Guid> questionCategoriesId);
        IEnumerable<QuestionCategory> GetQuestionCategoriesByTicketCategories(IList<Guid> ticketCategoriesIds);
        QuestionCategory GetQuestionCategoryById(Guid questionCategoryId, INetExamDbContext context = null);
        QuestionCategory GetQuestionCategoryByQuestionId(Guid questionId, INetExamDbContext context = null);
        IEnumerable<QuestionCategory> GetQuestionCategoriesByStudentCategory(int studentCategoryNum);
    }
}
