/*
 * Brings the SQLite user database to version 9 by reading the highest version recorded in
 * DBVERSION. A newer file shows a message and exits the application, and a current file returns at
 * once. Otherwise the file is copied to a backup, NetExamDbContext initializes the database, and
 * version 9 is recorded.
 */
using System;
using System.Data.SQLite;
using System.IO;
using Dorleria.NetExam.Common;
using NLog;

namespace Dorleria.NetExam.DB
{
    public class DBUpdateService : IDBUpdateService
    {
        private static readonly ILogger s_logger = LogManager.GetCurrentClassLogger();
        public const int LastAvailableVersion = 9;
        private readonly IMsgWindowService _msgWindowService;

        public DBUpdateService(IMsgWindowService msgWindowService) => _msgWindowService = msgWindowService;

        public void Update(string connectionString)
        {
            s_logger.Info("DBUpdateService.Update()");
            using (var connection = new SQLiteConnection(connectionString))
            {
                connection.Open();
                // Creates the version table on first run so the query below works; an empty table
                // gives version 0 through IFNULL.
                Execute(connection, "CREATE TABLE IF NOT EXISTS DBVERSION (Id INTEGER PRIMARY KEY, DbVersion INT NOT NULL, ContentVersion NVARCHAR(10) NOT NULL, UpdateTime DATETIME)");
                var dbVersion = Convert.ToInt32(Execute(connection, "SELECT IFNULL(MAX(DbVersion), 0) FROM DBVERSION"));
                if (dbVersion > LastAvailableVersion)
                {
                    _msgWindowService.Show("База данных приложения имеет неподдерживаемую версию.\nПриложение будет закрыто.", "", MsgWindowType.OK);
                    Environment.Exit(0);
                }
                if (dbVersion == LastAvailableVersion)
                    return;
                // The copy is taken before any schema change. For example, database.sqlite3 is
                // copied to Backups/database.ddMMyyyy_HHmmss.bak next to the file.
                BackupExistingDB(connection.FileName);
                using (var context = new NetExamDbContext(connectionString))
                    context.Database.Initialize(false);
                // The version is recorded only after initialization returns, so a failure there
                // leaves it unchanged and the update runs again on the next start.
                Execute(connection, $"INSERT INTO DBVERSION (DbVersion, ContentVersion, UpdateTime) VALUES ({LastAvailableVersion}, '', datetime('now'))");
            }
        }

        private static object Execute(SQLiteConnection connection, string sql)
        {
            using (var command = new SQLiteCommand(sql, connection))
                return command.ExecuteScalar();
        }

        private static void BackupExistingDB(string dbPath)
        {
            var backupsDir = Path.Combine(Path.GetDirectoryName(dbPath), "Backups");
            Directory.CreateDirectory(backupsDir);
            File.Copy(dbPath, Path.Combine(backupsDir, Path.GetFileNameWithoutExtension(dbPath) + "." + DateTime.Now.ToString("ddMMyyyy_HHmmss") + ".bak"));
        }
    }
}
