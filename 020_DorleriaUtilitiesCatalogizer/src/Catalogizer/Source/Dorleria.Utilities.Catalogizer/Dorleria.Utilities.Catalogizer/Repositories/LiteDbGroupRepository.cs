/*
 * Reads Group documents from a LiteDB collection and returns them as CatalogGroup models through
 * the injected converter. Search text is matched against the group name. When the text also parses
 * as a GUID, it is matched against the document's Id or StableId as well. GetListAsync and the
 * ProcessSearch override build the same predicate, so both search paths agree. Lookup by stable id
 * returns only a document whose ReplacedById is null.
 */
using System;
using System.Collections.Generic;
using Dorleria.Utilities.DataAccessKit.LiteDb;
using RalveVex.SharedDTO;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using Dorleria.Utilities.Catalogizer.LiteDB.Converters;
using Dorleria.Utilities.Catalogizer.LiteDB.Repositories.LiteDbCatalogRepositoryBase;
using Dorleria.Utilities.DataAccessKit.LiteDb.Extensions;
using LiteDB.Async;

namespace Dorleria.Utilities.Catalogizer.LiteDB.Repositories
{
    public class LiteDbGroupRepository : LiteDbCatalogRepositoryBase<CatalogGroup, Group>
    {
        private readonly ILiteDatabaseProvider m_databaseProvider;
        private readonly IDataConverter<CatalogGroup, Group> m_dataConverter;

        public LiteDbGroupRepository(ILiteDatabaseProvider databaseProvider, IDataConverter<CatalogGroup, Group> dataConverter)
            : base(databaseProvider, dataConverter)
        {
            m_databaseProvider = databaseProvider;
            m_dataConverter = dataConverter;
        }

        public override async Task<IReadOnlyList<CatalogGroup>> GetListAsync(string search = null)
        {
            // Guid.TryParse returns false for null or non-GUID text, so possibleGuid stays null
            // and the predicate reduces to the name match; for example, the search "north" selects
            // only groups whose Name contains "north".
            Guid? possibleGuid = null;
            if (Guid.TryParse(search, out var parsedGuid))
                possibleGuid = parsedGuid;

            return (await m_databaseProvider
                .GetDatabase()
                .GetCollection<Group>()
                .Query()
                .WhereIf(!string.IsNullOrEmpty(search),
                    it => it.Name.Contains(search) || possibleGuid != null && (it.Id == possibleGuid || it.StableId == possibleGuid))
                .ToListAsync()
                .ConfigureAwait(false)).ConvertAll(m_dataConverter.ToCatalogModel);
        }

        public override async Task<CatalogGroup> GetByStableIdAsync(Guid id)
        {
            // Of the documents sharing this StableId, only one that has not been replaced by
            // another is accepted; if none qualifies, null is returned instead of a converted
            // model.
            var entity = await m_databaseProvider
                .GetDatabase()
                .GetCollection<Group>()
                .Query()
                .Where(group => group.StableId == id && group.ReplacedById == null)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);

            return entity == null ? null : m_dataConverter.ToCatalogModel(entity);
        }

        protected override ILiteQueryableAsync<Group> ProcessSearch(ILiteQueryableAsync<Group> collection, string search)
        {
            Guid? possibleGuid = null;
            if (Guid.TryParse(search, out var parsedGuid))
                possibleGuid = parsedGuid;

            return collection.WhereIf(!string.IsNullOrEmpty(search),
                it => it.Name.Contains(search) || possibleGuid != null && (it.Id == possibleGuid || it.StableId == possibleGuid));
        }
    }
} 
