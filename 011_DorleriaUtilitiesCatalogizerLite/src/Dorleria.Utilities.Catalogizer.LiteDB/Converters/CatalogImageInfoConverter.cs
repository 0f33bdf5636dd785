/*
 * Maps image info between the catalog model and the LiteDB ImageInfo record. It copies eight
 * properties straight across in each direction: identity, commit state, the replacement link, and
 * the large, preview and small names.
 */
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using RalveVex.SharedDTO;

namespace Dorleria.Utilities.Catalogizer.LiteDB.Converters;

public sealed class CatalogImageInfoConverter
    : IDataConverter<CatalogImageInfo, ImageInfo> {
    public CatalogImageInfo ToCatalogModel(ImageInfo databaseData) {
        return new CatalogImageInfo {
            Id = databaseData.Id,
            StableId = databaseData.StableId,
            ChangingDate = databaseData.ChangingDate,
            IsCommited = databaseData.IsCommited,
            ReplacedById = databaseData.ReplacedById,
            LargeName = databaseData.LargeName,
            PreviewName = databaseData.PreviewName,
            SmallName = databaseData.SmallName
        };
    }

    /// <summary>
    /// Mirrors ToCatalogModel. The two methods must list the same properties, or a round trip drops
    /// data.
    /// </summary>
    public ImageInfo ToDatabaseModel(CatalogImageInfo catalogData) {
        return new ImageInfo {
            Id = catalogData.Id,
            StableId = catalogData.StableId,
            ChangingDate = catalogData.ChangingDate,
            IsCommited = catalogData.IsCommited,
            ReplacedById = catalogData.ReplacedById,
            LargeName = catalogData.LargeName,
            PreviewName = catalogData.PreviewName,
            SmallName = catalogData.SmallName
        };
    }
}
