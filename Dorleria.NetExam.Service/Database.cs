// Own code (missing in the first commit): the process-wide user-database context that UserDbService (and the
// seeders) work on. Each new Database opens a fresh context on the user database of the settings.
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Settings;

namespace Dorleria.NetExam.DB
{
    public class Database
    {
        public Database()
        {
            DbEntity?.Dispose();
            DbEntity = new NetExamDbContext(DefaultConfiguration.GetConnectionString(ServiceSettings.Current.DBPath));
        }

        public static INetExamDbContext DbEntity { get; private set; }
    }
}
