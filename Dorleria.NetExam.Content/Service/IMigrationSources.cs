// Own code (missing in the first commit): the two content sources MigrationLiteDBService reads, the installed content
// DB (officialDb.db / GIMS) and its incremental update (officialDb.inc / gims.inc).
namespace Dorleria.NetExam.Service
{
    public interface IMigrationOfficialDBSource : IMigrationDBSource
    {
    }

    public interface IMigrationIncrementalDBSource : IMigrationDBSource
    {
    }
}
