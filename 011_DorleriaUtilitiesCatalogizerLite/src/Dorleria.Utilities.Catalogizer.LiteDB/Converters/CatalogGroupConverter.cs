/*
 * Maps a catalog group to and from the Group record stored in LiteDB by copying the same nine
 * properties one to one in each direction. Neither method adds, drops or converts a field, and the
 * child group lists are assigned as they are. A property added to either model must be added to
 * both methods here, or it is lost on a save and reload.
 */
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using RalveVex.SharedDTO;

namespace Dorleria.Utilities.Catalogizer.LiteDB.Converters;

public sealed class CatalogGroupConverter
    : IDataConverter<CatalogGroup, Group> {
    /// <summary>
    /// A null argument throws NullReferenceException on the first property read, because there is
    /// no guard.
    /// </summary>
    public CatalogGroup ToCatalogModel(Group databaseData) {
        return new CatalogGroup {
            Id = databaseData.Id,
            Name = databaseData.Name,
            Description = databaseData.Description,
            StableId = databaseData.StableId,
            ChangingDate = databaseData.ChangingDate,
            ChildGroups = databaseData.ChildGroups,
            ChildLeafGroups = databaseData.ChildLeafGroups,
            IsCommited = databaseData.IsCommited,
            ReplacedById = databaseData.ReplacedById,
        };
    }

    public Group ToDatabaseModel(CatalogGroup catalogData) {
        return new Group {
            Id = catalogData.Id,
            Name = catalogData.Name,
            Description = catalogData.Description,
            StableId = catalogData.StableId,
            ChangingDate = catalogData.ChangingDate,
            ChildGroups = catalogData.ChildGroups,
            ChildLeafGroups = catalogData.ChildLeafGroups,
            IsCommited = catalogData.IsCommited,
            ReplacedById = catalogData.ReplacedById
        };
    }
}
