/*
 * Tests the start-up handling of the user database. DatabaseCheckService decides whether a user
 * database exists or can be made from a content file, DBUpdateService raises its schema version,
 * and BackupService saves and restores the user tickets and user databases together. The class
 * stands in for both the message window and localization: it records every message in m_messages
 * and returns default texts, so tests assert on what would be shown. Dispose restores the working
 * directory, disposes Database.DbEntity and clears the SQLite pools before deleting the folder.
 */
using System.Data.SQLite;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.Localization;
using Xunit;

namespace NetExam.Content.Tests;

/// <summary>The user DB check (DatabaseCheckService) and update (DBUpdateService) and the backup of both databases.</summary>
public sealed class UserDatabaseTests : IDisposable, IMsgWindowService, ILocalizationService
{
    private readonly ContentFolder m_folder = new();
    private readonly List<(string, MsgWindowType)> m_messages = [];
    private readonly string m_currentDirectory = Environment.CurrentDirectory;

    /// <summary>
    /// Each call builds a new check service and passes this instance as both the message window and
    /// the localization service.
    /// </summary>
    private DatabaseCheckService Check() => new(this, this, new OfficialDbService(), m_folder.Settings, new UserDbService());

    [Fact]
    public void MissingUserDatabaseIsReportedAndStopsTheStart()
    {
        // CurrentDirectory is process-wide, so Dispose restores the value saved in
        // m_currentDirectory.
        Environment.CurrentDirectory = m_folder.Dir; // not the program's folder, which holds the shipped content.sqlite3
        Assert.False(Check().CheckDbFileExistence());
        Assert.Equal([("База данных не найдена.", MsgWindowType.MsgWarning)], m_messages);
    }

    [Fact]
    public void OldContentFileBecomesTheUserDatabase()
    {
        // Both files may be empty. InvalidateDbFile followed by CheckDbFileExistence must produce
        // the file at Settings.DBPath without showing any message.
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
        // A DBVERSION table with one row at DbVersion 8 makes the database older than the version
        // the update brings it to.
        var connectionString = DefaultConfiguration.GetConnectionString(m_folder.Settings.DBPath);
        using (var connection = new SQLiteConnection(connectionString))
        {
            connection.Open();
            new SQLiteCommand("CREATE TABLE DBVERSION (Id INTEGER PRIMARY KEY, DbVersion INT NOT NULL, ContentVersion NVARCHAR(10) NOT NULL, UpdateTime DATETIME);" +
                "INSERT INTO DBVERSION (DbVersion, ContentVersion) VALUES (8, '')", connection).ExecuteNonQuery();
        }
        var update = new DBUpdateService(this);
        // The second Update must find version 9 and do nothing, so there is exactly one backup
        // file and MAX(DbVersion) is 9.
        update.Update(connectionString);
        update.Update(connectionString);

        Assert.Single(Directory.GetFiles(Path.Combine(m_folder.Dir, "Backups"), "database.*.bak"));
        using (var connection = new SQLiteConnection(connectionString))
        {
            connection.Open();
            // SQLite returns the integer aggregate as a long, hence 9L.
            Assert.Equal(9L, new SQLiteCommand("SELECT MAX(DbVersion) FROM DBVERSION", connection).ExecuteScalar());
        }
    }

    [Fact]
    [Trait("Category", "NativeSqlite")]
    public void BackupOfBothDatabasesIsRestored()
    {
        var connectionString = DefaultConfiguration.GetConnectionString(m_folder.Settings.DBPath);
        // Update prepares the user database at the settings' path before the services below
        // connect to it.
        new DBUpdateService(this).Update(connectionString);
        var userDb = new UserDbService();
        var userTickets = new UserTicketDbService(m_folder.Settings);
        userDb.Connect();
        var kept = userTickets.NewUserTicket();
        kept.Name = "Мой тест";
        userTickets.Save(kept);
        var school = userDb.GetSchool();
        school.Name = "Автошкола №1";
        userDb.SaveChanges();
        // The list order matters: restoring with the same databases in reverse order throws
        // ArgumentException at the end.
        var databases = new List<ISerializableDb> { userTickets, userDb };
        var backup = m_folder.PathOf("backup.backup");
        Assert.True(new BackupService().Backup(databases, backup));

        // what is saved after the backup is undone by the restore; what is changed after either is saved
        var later = userTickets.NewUserTicket();
        later.Name = "Новый тест";
        userTickets.Save(later);
        school.Name = "Автошкола №2";
        userDb.SaveChanges();
        Assert.True(new BackupService().Restore(databases, backup));
        Assert.Equal(kept.Id, userTickets.GetTicketByName("Мой тест").Id);
        Assert.Null(userTickets.GetTicketById(later.Id));
        // The school entity read before the backup shows the restored name. Saving a new Lic
        // afterwards keeps both that name and the new licence, which a fresh context confirms.
        Assert.Equal("Автошкола №1", school.Name);
        school.Lic = "77Л01 0001234";
        userDb.SaveChanges();
        using (var context = new NetExamDbContext(connectionString))
            Assert.Equal(("Автошкола №1", "77Л01 0001234"), (context.Schools.Single().Name, context.Schools.Single().Lic));
        Assert.Throws<ArgumentException>(() => new BackupService().Restore(new List<ISerializableDb> { userDb, userTickets }, backup));
    }

    /// <summary>
    /// Records the message and its type, ignores the title, and always answers true.
    /// </summary>
    public bool? Show(string msg, string title = "", MsgWindowType type = MsgWindowType.Informaton)
    {
        m_messages.Add((msg, type));
        return true;
    }

    public bool? Show(object owner, string msg, string title = "", MsgWindowType type = MsgWindowType.Informaton) => Show(msg, title, type);

    public void Close()
    {
    }

    /// <summary>
    /// Returning the default means the asserted messages are the built-in default texts.
    /// </summary>
    public string GetValueOrDefault(string key, string defaultValue) => defaultValue;

    public void Dispose()
    {
        Environment.CurrentDirectory = m_currentDirectory;
        Database.DbEntity?.Dispose();
        SQLiteConnection.ClearAllPools();
        m_folder.Dispose();
    }
}
