/*
 * Declares lookups over a question database in two shapes: entity types from DB.Entities, and
 * RalveVex.SharedDTO types for groups, leaf groups, questions and database info. Lookups go by
 * Guid, Guid list or name, and move between tickets, ticket categories, question categories,
 * questions and answers. SetUseBigPictures is the only member returning void; it sits beside the
 * image lookup's own nullable size flag.
 */
using System;
using System.Collections.Generic;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using RalveVex.SharedDTO.Versioning;

namespace Dorleria.NetExam.Service
{
    public interface IOfficialDbService
    {
        IEnumerable<Answer> GetAnswersByQuestionId(Guid questionId);
        /// <summary>
        /// This is the batch form of the answer lookup. It returns one dictionary keyed by Guid,
        /// built from the given sequence of question ids.
        /// </summary>
        IDictionary<Guid, IEnumerable<Answer>> GetAnswersByQuestionsId(IEnumerable<Guid> questionsId);
        int GetDBVersionNumber();
        DbVersionInfo GetDbVersion();
        /// <summary>
        /// Unlike IImageService, imageSize has no default here, so callers must pass it explicitly,
        /// even when they pass null.
        /// </summary>
        IEnumerable<Image> GetImagesByIds(Guid[] imageIds, bool? imageSize);
        Question GetQuestionById(Guid id);
        IEnumerable<QuestionCategory> GetQuestionCategories();
        IEnumerable<QuestionCategory> GetQuestionCategories(IEnumerable<Guid> questionCategoriesId);
        IEnumerable<QuestionCategory> GetQuestionCategoriesByTicketCategories(IList<Guid> ticketCategoriesIds);
        QuestionCategory GetQuestionCategoryById(Guid questionCategoryId);
        QuestionCategory GetQuestionCategoryByQuestionId(Guid questionId);
        IEnumerable<Question> GetQuestionsByIds(IEnumerable<Guid> questionsIds);
        IEnumerable<Question> GetQuestionsByQuestionCategoryAndTicketCategory(Guid questionCategoryId, Guid ticketCategoryId);
        IEnumerable<Question> GetQuestionsByQuestionCategoryId(Guid questionCategoryId);
        IEnumerable<Question> GetQuestionsByTicketId(Guid ticketId);
        Ticket GetTicketByCategoryIdAndName(Guid ticketCategoryId, string name);
        Ticket GetTicketByQuestionId(Guid questionId);
        TicketCategory GetTicketCategoryByTicketId(Guid ticketId);
        IEnumerable<Ticket> GetTickets();
        IEnumerable<Ticket> GetTicketsByIds(IEnumerable<Guid> ticketsId);
        IEnumerable<Ticket> GetTicketsByTicketCategoryId(Guid ticketCategoryId);
        void SetUseBigPictures(bool useBigPictures);
        string DBName { get; }
        /// <summary>
        /// These members are written fully qualified because only RalveVex.SharedDTO.Versioning is
        /// imported. Unqualified Question therefore means the entity, so GetQuestionById and
        /// GetQuestionDBById return different types.
        /// </summary>
        RalveVex.SharedDTO.DBInfo GetDBinfo();
        RalveVex.SharedDTO.Group GetGroupByName(string name);
        IEnumerable<RalveVex.SharedDTO.Group> GetGroupsByIdList(List<Guid> ids);
        IEnumerable<RalveVex.SharedDTO.Group> GetOutdatedGroups();
        IEnumerable<RalveVex.SharedDTO.LeafGroup> GetLeafGroupByIds(List<Guid> ids);
        RalveVex.SharedDTO.Question GetQuestionDBById(Guid id);
        IEnumerable<RalveVex.SharedDTO.Question> GetQuestionsDBByIds(IEnumerable<Guid> questionsIds);
    }
}
