/*
 * Locates the lookup update file: the path from the db.update.lookup app setting, or
 * content.sqlite3 if unset, made absolute against the current directory.
 */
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
