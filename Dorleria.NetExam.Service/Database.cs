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
