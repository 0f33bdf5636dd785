/*
 * Two-way mapping between a catalog model and its LiteDB storage record.
 */
namespace Dorleria.Utilities.Catalogizer.LiteDB.Converters;

public interface IDataConverter<TCatalogData, TDatabaseData> {
    TCatalogData ToCatalogModel(TDatabaseData databaseData);
    TDatabaseData ToDatabaseModel(TCatalogData catalogData);
}
