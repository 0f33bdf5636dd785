// Own code: the two members of DbLookupDataUpdater (SharedNetExam/DAL/Migrations, SQL CE, left out) that
// DatabaseCheckService uses: the shipped database that becomes the user DB when there is none (an SQLite file here).
using System.Configuration;
using System.IO;

namespace Dorleria.NetExam.DB.Migrations
{
    internal static class DbLookupDataUpdater
    {
        public const string UPDATE_FILE_CONFIG_KEY = "db.update.lookup";
        public const string UPDATE_FILE_DEFAULT = "content.sqlite3";

        public static string UpdateFileName => Path.GetFullPath(ConfigurationManager.AppSettings[UPDATE_FILE_CONFIG_KEY] ?? UPDATE_FILE_DEFAULT);

        public static bool UpdateExists => File.Exists(UpdateFileName);
    }
}
