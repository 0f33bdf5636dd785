/*
 * Adds no members to IMigrationDBSource; it only gives official sources their own type.
 */
namespace Dorleria.NetExam.Service
{
    public interface IMigrationOfficialDBSource : IMigrationDBSource
    {
    }
}
