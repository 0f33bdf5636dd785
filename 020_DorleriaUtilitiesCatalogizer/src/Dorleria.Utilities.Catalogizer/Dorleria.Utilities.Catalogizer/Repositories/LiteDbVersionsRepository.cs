/*
 * Reads every DbVersionInfo document from the LiteDB collection of that type and returns them as
 * they are stored, with no filtering, ordering or conversion, to implement IVersionsRepository.
 */
using System;
using System.Collections.Generic;
using Dorleria.Utilities.Catalogizer.LiteDb.DataAccess.Repositories.Infrastructure;
using Dorleria.Utilities.DataAccessKit.LiteDb;
using RalveVex.SharedDTO.Versioning;
using System.Threading.Tasks;
using LiteDB.Async;

namespace Dorleria.Utilities.Catalogizer.LiteDB.Repositories
{
    public class LiteDbVersionsRepository : IVersionsRepository
    {
        private ILiteDatabaseProvider m_databaseProvider;

        public LiteDbVersionsRepository(ILiteDatabaseProvider databaseProvider)
        {
            m_databaseProvider = databaseProvider;
        }
        
        public async Task<IReadOnlyList<DbVersionInfo>> GetVersionsListAsync()
        {
            // An empty collection yields an empty list; ConfigureAwait(false) lets the
            // continuation run without the caller's context.
            return await m_databaseProvider
                .GetDatabase()
                .GetCollection<DbVersionInfo>()
                .Query()
                .ToListAsync()
                .ConfigureAwait(false);
        }
    }
}
