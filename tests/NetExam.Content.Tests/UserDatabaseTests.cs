using System.Data.SQLite;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.Localization;
using Xunit;

namespace NetExam.Content.Tests;

/// <summary>Job 22: the user DB check (DatabaseCheckService) and update (DBUpdateService); job 8 for both databases.</summary>
public sealed class UserDatabaseTests : IDisposable, IMsgWindowService, ILocalizationService
{
    private readonly ContentFolder m_folder = new();
    private readonly List<(string, MsgWindowType)> m_messages = [];

    private DatabaseCheckService Check() => new(this, this, new OfficialDbService(), m_folder.Settings, new UserDbService());

    [Fact]
    public void MissingUserDatabaseIsReportedAndStopsTheStart()
    {
        Assert.False(Check().CheckDbFileExistence());
        Assert.Equal([("База данных не найдена.", MsgWindowType.MsgWarning)], m_messages);
    }

    [Fact]
    public void OldContentFileBecomesTheUserDatabase()
    {
        File.WriteAllText(m_folder.PathOf("content.sqlite3"), "");
        File.WriteAllText(m_folder.PathOf(OfficialDbService.DEFAULT_OFFICIAL_DB_NAME), "");
        var check = Check();
        check.InvalidateDbFile();
        Assert.True(check.CheckDbFileExistence());
        Assert.True(File.Exists(m_folder.Settings.DBPath));
        Assert.Empty(m_messages);
    }

    [Fact]
    [Trait("Category", "NativeSqlite")]
    public void OlderUserDatabaseIsBackedUpAndUpdatedOnce()
    {
        var connectionString = DefaultConfiguration.GetConnectionString(m_folder.Settings.DBPath);
        using (var connection = new SQLiteConnection(connectionString))
        {
            connection.Open();
            new SQLiteCommand("CREATE TABLE DBVERSION (Id INTEGER PRIMARY KEY, DbVersion INT NOT NULL, ContentVersion NVARCHAR(10) NOT NULL, UpdateTime DATETIME);" +
                "INSERT INTO DBVERSION (DbVersion, ContentVersion) VALUES (8, '')", connection).ExecuteNonQuery();
        }
        var update = new DBUpdateService(this);
        update.Update(connectionString);
        update.Update(connectionString);

        Assert.Single(Directory.GetFiles(Path.Combine(m_folder.Dir, "Backups"), "database.*.bak"));
        using (var connection = new SQLiteConnection(connectionString))
        {
            connection.Open();
            Assert.Equal(9L, new SQLiteCommand("SELECT MAX(DbVersion) FROM DBVERSION", connection).ExecuteScalar());
        }
    }

    [Fact]
    [Trait("Category", "NativeSqlite")]
    public void BackupOfBothDatabasesIsRestored()
    {
        new DBUpdateService(this).Update(DefaultConfiguration.GetConnectionString(m_folder.Settings.DBPath));
        var userDb = new UserDbService();
        var userTickets = new UserTicketDbService(m_folder.Settings);
        userDb.Connect();
        var databases = new List<ISerializableDb> { userTickets, userDb };
        var backup = m_folder.PathOf("backup.backup");
        Assert.True(new BackupService().Backup(databases, backup));
        var userDbBytes = File.ReadAllBytes(m_folder.Settings.DBPath);
        var userTicketsBytes = File.ReadAllBytes(m_folder.PathOf(UserTicketDbService.DbName));

        File.WriteAllBytes(m_folder.Settings.DBPath, []);
        userTickets.Connect();
        userTickets.Save(userTickets.NewUserTicket());
        Assert.True(new BackupService().Restore(databases, backup));
        // The files come back as they were backed up; the user tests' later write-ahead log is dropped.
        Assert.Equal(userDbBytes, File.ReadAllBytes(m_folder.Settings.DBPath));
        Assert.Equal(userTicketsBytes, File.ReadAllBytes(m_folder.PathOf(UserTicketDbService.DbName)));
        Assert.False(File.Exists(m_folder.PathOf("usertickets-log.db")));
        Assert.Throws<ArgumentException>(() => new BackupService().Restore(new List<ISerializableDb> { userDb, userTickets }, backup));
    }

    public bool? Show(string msg, string title = "", MsgWindowType type = MsgWindowType.Informaton)
    {
        m_messages.Add((msg, type));
        return true;
    }

    public bool? Show(object owner, string msg, string title = "", MsgWindowType type = MsgWindowType.Informaton) => Show(msg, title, type);

    public void Close()
    {
    }

    public string GetValueOrDefault(string key, string defaultValue) => defaultValue;

    public void Dispose()
    {
        Database.DbEntity?.Dispose();
        SQLiteConnection.ClearAllPools();
        m_folder.Dispose();
    }
}
