/*
 * Works out the current database version from the repository's version records, returning 0 when
 * none exist.
 */
using Dorleria.Utilities.Catalogizer.LiteDb.DataAccess.Repositories.Infrastructure;
using RalveVex.SharedDTO.Versioning;
using System.Linq;
using System.Threading.Tasks;

namespace Dorleria.Utilities.Catalogizer.LiteDb.DataAccess.Services.DbVersionInfo
{
    public class DbVersionInfoService : IDbVersionInfoService
    {
        private readonly IVersionsRepository _versionsRepository;

        public DbVersionInfoService(IVersionsRepository versionsRepository)
        {
            _versionsRepository = versionsRepository;
        }

        public async Task<int> GetCurrentVersionAsync()
        {
            // Sorting by release date and taking the last item picks the newest release; OrderBy
            // is stable, so among equal dates the last in repository order wins.
            var versionList =
                (from versionInfo in await _versionsRepository.GetVersionsListAsync()
                 orderby versionInfo.ReleaseDate
                 select versionInfo)
                .LastOrDefault();

            return versionList?.VersionNumber ?? 0;
        }
    }
}
