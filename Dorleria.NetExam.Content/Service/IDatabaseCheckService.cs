/*
 * Declares two operations: invalidating the database file and checking that it exists.
 */
namespace Dorleria.NetExam.Service
{
    public interface IDatabaseCheckService
    {
        void InvalidateDbFile();

        bool CheckDbFileExistence();
    }
}
