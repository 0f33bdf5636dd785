/*
 * Adds no members to IMigrationDBSource; it only gives incremental sources their own type.
 */
namespace Dorleria.NetExam.Service
{
    public interface IMigrationIncrementalDBSource : IMigrationDBSource
    {
    }
}
