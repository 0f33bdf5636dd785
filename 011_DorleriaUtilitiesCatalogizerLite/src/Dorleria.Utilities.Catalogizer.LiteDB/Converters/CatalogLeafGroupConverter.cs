/*
 * Maps leaf groups between the catalog model and the LiteDB LeafGroup record by copying eight
 * properties one to one. The question list is assigned as it is, and no new collection is built.
 */
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using RalveVex.SharedDTO;

namespace Dorleria.Utilities.Catalogizer.LiteDB.Converters;

public sealed class CatalogLeafGroupConverter
    : IDataConverter<CatalogLeafGroup, LeafGroup> {
    public CatalogLeafGroup ToCatalogModel(LeafGroup databaseData) {
        return new CatalogLeafGroup {
            Id = databaseData.Id,
            Name = databaseData.Name,
            Description = databaseData.Description,
            StableId = databaseData.StableId,
            ChangingDate = databaseData.ChangingDate,
            IsCommited = databaseData.IsCommited,
            ReplacedById = databaseData.ReplacedById,
            QuestionList = databaseData.QuestionList
        };
    }

    /// <summary>
    /// Must stay in step with ToCatalogModel, because a property copied in one direction but not
    /// the other is lost after a save and reload.
    /// </summary>
    public LeafGroup ToDatabaseModel(CatalogLeafGroup catalogData) {
        return new LeafGroup {
            Id = catalogData.Id,
            Name = catalogData.Name,
            Description = catalogData.Description,
            StableId = catalogData.StableId,
            ChangingDate = catalogData.ChangingDate,
            IsCommited = catalogData.IsCommited,
            ReplacedById = catalogData.ReplacedById,
            QuestionList = catalogData.QuestionList
        };
    }
}
