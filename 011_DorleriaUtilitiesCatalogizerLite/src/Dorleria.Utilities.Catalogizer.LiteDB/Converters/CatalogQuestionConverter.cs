/*
 * Maps questions between the catalog model and the LiteDB Question record, copying eleven
 * properties one to one in each direction. A question refers to its image by both ImageInfoId and
 * ImageInfoStableId. Both are carried across unchanged, and nothing here checks that they point to
 * the same image.
 */
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using RalveVex.SharedDTO;

namespace Dorleria.Utilities.Catalogizer.LiteDB.Converters;

public sealed class CatalogQuestionConverter
    : IDataConverter<CatalogQuestion, Question> {
    /// <summary>
    /// Text, answers, comment and correct answer are passed through without validation. A null
    /// input throws on the first property read.
    /// </summary>
    public CatalogQuestion ToCatalogModel(Question databaseData) {
        return new CatalogQuestion {
            Id = databaseData.Id,
            StableId = databaseData.StableId,
            ChangingDate = databaseData.ChangingDate,
            IsCommited = databaseData.IsCommited,
            ReplacedById = databaseData.ReplacedById,
            Text = databaseData.Text,
            Answers = databaseData.Answers,
            Comment = databaseData.Comment,
            CorrectAnswer = databaseData.CorrectAnswer,
            ImageInfoId = databaseData.ImageInfoId,
            ImageInfoStableId = databaseData.ImageInfoStableId
        };
    }

    public Question ToDatabaseModel(CatalogQuestion catalogData) {
        return new Question {
            Id = catalogData.Id,
            StableId = catalogData.StableId,
            ChangingDate = catalogData.ChangingDate,
            IsCommited = catalogData.IsCommited,
            ReplacedById = catalogData.ReplacedById,
            Text = catalogData.Text,
            Answers = catalogData.Answers,
            Comment = catalogData.Comment,
            CorrectAnswer = catalogData.CorrectAnswer,
            ImageInfoId = catalogData.ImageInfoId,
            ImageInfoStableId = catalogData.ImageInfoStableId
        };
    }
}
