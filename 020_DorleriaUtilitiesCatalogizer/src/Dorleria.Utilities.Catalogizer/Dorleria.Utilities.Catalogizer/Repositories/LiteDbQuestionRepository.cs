/*
 * Exposes Question documents stored in LiteDB as CatalogQuestion models through the injected
 * converter. Unlike the other catalog repositories, it hands all search filtering to the
 * FilterQuestions query extension. Both GetListAsync and the ProcessSearch override use that
 * extension, so the two paths apply identical rules. Stable-id lookup returns the current version
 * only.
 */
using System;
using Dorleria.Utilities.DataAccessKit.LiteDb;
using RalveVex.SharedDTO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using Dorleria.Utilities.Catalogizer.LiteDB.Converters;
using Dorleria.Utilities.Catalogizer.LiteDB.Extensions.LiteQueryableExtensions;
using Dorleria.Utilities.Catalogizer.LiteDB.Repositories.LiteDbCatalogRepositoryBase;
using LiteDB.Async;

namespace Dorleria.Utilities.Catalogizer.LiteDB.Repositories
{
    public class LiteDbQuestionRepository : LiteDbCatalogRepositoryBase<CatalogQuestion, Question>
    {
        private readonly ILiteDatabaseProvider m_databaseProvider;
        private readonly IDataConverter<CatalogQuestion, Question> m_dataConverter;

        public LiteDbQuestionRepository(ILiteDatabaseProvider databaseProvider, IDataConverter<CatalogQuestion, Question> dataConverter)
            : base(databaseProvider, dataConverter)
        {
            m_databaseProvider = databaseProvider;
            m_dataConverter = dataConverter;
        }

        public override async Task<IReadOnlyList<CatalogQuestion>> GetListAsync(string search = null)
        {
            // The search string, including null, is passed to FilterQuestions unchanged; the
            // results are converted one by one after loading.
            return (await m_databaseProvider
                .GetDatabase()
                .GetCollection<Question>()
                .Query()
                .FilterQuestions(search)
                .ToListAsync()
                .ConfigureAwait(false)).ConvertAll(m_dataConverter.ToCatalogModel);
        }

        public override async Task<CatalogQuestion> GetByStableIdAsync(Guid id)
        {
            // Requires ReplacedById to be null, so a stable id whose every document has been
            // replaced yields null rather than an older version.
            var entity = await m_databaseProvider
                .GetDatabase()
                .GetCollection<Question>()
                .Query()
                .Where(group => group.StableId == id && group.ReplacedById == null)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);

            return entity == null ? null : m_dataConverter.ToCatalogModel(entity);
        }

        protected override ILiteQueryableAsync<Question> ProcessSearch(ILiteQueryableAsync<Question> collection, string search)
        {
            return collection.FilterQuestions(search);
        }
    }
}
