/*
 * Maps shared question records to catalog questions, copying text, answers, correct answer,
 * comment, image references and the versioning fields for each one.
 */
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using SharedQuestion = RalveVex.SharedDTO.Question;
using System.Collections.Generic;
using System.Linq;

namespace Dorleria.Utilities.Catalogizer.LiteDb.DataAccess.Extensions
{
    public static class QuestionsExtensions
    {
        /// <summary>
        /// Output keeps the input order with one catalog question per source item; ToList builds it
        /// eagerly, so adding or removing source items afterwards leaves it unchanged.
        /// </summary>
        public static List<CatalogQuestion> ToCatalogQuestionList(this List<SharedQuestion> questions)
        {
            var catalogQuestions = questions.Select(question =>
                new CatalogQuestion
                {
                    Id = question.Id,
                    ChangingDate = question.ChangingDate,
                    IsCommited = question.IsCommited,
                    ReplacedById = question.ReplacedById,
                    StableId = question.StableId,
                    Answers = question.Answers,
                    Comment = question.Comment,
                    CorrectAnswer = question.CorrectAnswer,
                    ImageInfoId = question.ImageInfoId,
                    ImageInfoStableId = question.ImageInfoStableId,
                    Text = question.Text
                })
                .ToList();

            return catalogQuestions;
        }
    }
}
