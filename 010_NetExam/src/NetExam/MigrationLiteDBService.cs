
/*
 * Contract for running migrations, closing, and reporting the current and last available database
 * versions.
 */
namespace Dorleria.NetExam
{
    public interface IMigrationLiteDBService
    {
        void Migrate();

        void Close();

        bool HasIncrementalDB { get; }

        int CurrentDbVersion { get; }

        int LastAvailableVersion { get; }
    }
}
