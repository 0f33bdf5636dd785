/*
 * Serves ImageInfo documents from LiteDB as CatalogImageInfo models, converting each one through
 * the injected converter. Search text is matched against the preview, large and small names. When
 * the text parses as a GUID, it is also matched against Id and StableId. GetListAsync and the
 * ProcessSearch override build the same predicate. GetByStableIdAsync returns only the current
 * document for a stable id, meaning one with no ReplacedById.
 */
using System;
using System.Linq.Expressions;
using Dorleria.Utilities.DataAccessKit.LiteDb;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using Dorleria.Utilities.Catalogizer.LiteDB.Converters;
using Dorleria.Utilities.Catalogizer.LiteDB.Repositories.LiteDbCatalogRepositoryBase;
using Dorleria.Utilities.DataAccessKit.LiteDb.Extensions;
using LiteDB.Async;

namespace Dorleria.Utilities.Catalogizer.LiteDB.Repositories
{
    public class LiteDbImageInfoRepository : LiteDbCatalogRepositoryBase<CatalogImageInfo, RalveVex.SharedDTO.ImageInfo>
    {
        /// <summary>
        /// Kept alongside the base-class arguments so the overrides can open the collection and
        /// convert the results themselves.
        /// </summary>
        private readonly ILiteDatabaseProvider m_databaseProvider;
        private readonly IDataConverter<CatalogImageInfo, RalveVex.SharedDTO.ImageInfo> m_dataConverter;

        public LiteDbImageInfoRepository(ILiteDatabaseProvider databaseProvider, IDataConverter<CatalogImageInfo, RalveVex.SharedDTO.ImageInfo> dataConverter)
            : base(databaseProvider, dataConverter)
        {
            m_databaseProvider = databaseProvider;
            m_dataConverter = dataConverter;
        }

        public override async Task<IReadOnlyList<CatalogImageInfo>> GetListAsync(string search = null)
        {
            // A GUID-shaped search still tries the three name matches too; a hit in any one of
            // them, or an Id or StableId equal to the parsed value, selects the document.
            Guid? possibleGuid = null;
            if (Guid.TryParse(search, out var parsedGuid))
                possibleGuid = parsedGuid;

            // ConvertAll maps every loaded entity to its catalog model after the whole list has
            // been read; an empty result gives an empty list.
            return (await m_databaseProvider
                .GetDatabase()
                .GetCollection<RalveVex.SharedDTO.ImageInfo>()
                .Query()
                .WhereIf(!string.IsNullOrEmpty(search), 
                    it => it.PreviewName.Contains(search) || it.LargeName.Contains(search) || it.SmallName.Contains(search)
                        || possibleGuid != null && (it.Id == possibleGuid || it.StableId == possibleGuid))
                .ToListAsync()
                .ConfigureAwait(false)).ConvertAll(m_dataConverter.ToCatalogModel);
        }

        public override async Task<CatalogImageInfo> GetByStableIdAsync(Guid id)
        {
            var entity = await m_databaseProvider
                .GetDatabase()
                .GetCollection<RalveVex.SharedDTO.ImageInfo>()
                .Query()
                .Where(group => group.StableId == id && group.ReplacedById == null)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);

            return entity == null ? null : m_dataConverter.ToCatalogModel(entity);
        }

        /// <summary>
        /// Applies the same filter to a query the caller supplies and returns the query without
        /// executing it.
        /// </summary>
        protected override ILiteQueryableAsync<RalveVex.SharedDTO.ImageInfo> ProcessSearch(ILiteQueryableAsync<RalveVex.SharedDTO.ImageInfo> collection, string search)
        {
            Guid? possibleGuid = null;
            if (Guid.TryParse(search, out var parsedGuid))
                possibleGuid = parsedGuid;

            return collection.WhereIf(!string.IsNullOrEmpty(search), 
                    it => it.PreviewName.Contains(search) || it.LargeName.Contains(search) || it.SmallName.Contains(search)
                        || possibleGuid != null && (it.Id == possibleGuid || it.StableId == possibleGuid));
        }
    }
}
