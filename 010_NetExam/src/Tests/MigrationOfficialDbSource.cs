/*
 * Opens the officialDb.db file through the inherited official database service so that it can
 * serve as a migration source.
 */
namespace Dorleria.NetExam.Service
{
    public class MigrationOfficialDbSource : OfficialDbService, IMigrationOfficialDBSource, IMigrationDBSource
    {
        private const string OFFICIAL_BASE_FILE_NAME = "officialDb.db";

        public MigrationOfficialDbSource() : base(OFFICIAL_BASE_FILE_NAME){}
    }
}
