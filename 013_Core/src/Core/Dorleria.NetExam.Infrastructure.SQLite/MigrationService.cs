/*
 * Implements the migration contract as a no-op: both supported versions are zero and both update
 * calls succeed.
 */
namespace Dorleria.NetExam.Infrastructure.SQLite
{
    using Dorleria.NetExam.Infrastructure.Services;

    public class MigrationService : IDbMigrationService
    {
        public int MaxSupportedDbVersion => 0;
        public string MaxSupportedContentVersion { get; } = "0";

        /// <summary>
        /// The versionService argument is never read; true is returned unconditionally.
        /// </summary>
        public bool UpdateContent(IDbVersionService versionService)
        {
            return true;
        }

        public bool UpdateDatabase(IDbVersionService versionService)
        {
            return true;
        }
    }
}
