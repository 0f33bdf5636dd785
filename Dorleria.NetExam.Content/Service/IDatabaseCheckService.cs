// Own code (missing in the first commit): the user DB file check the bootstrapper runs before the update (DatabaseCheckService).
namespace Dorleria.NetExam.Service
{
    public interface IDatabaseCheckService
    {
        void InvalidateDbFile();

        bool CheckDbFileExistence();
    }
}
