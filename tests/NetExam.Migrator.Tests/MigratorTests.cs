/*
 * Runs the migrator program against copies of the SourceDatabase fixture and checks what it
 * writes. The tests cover the all, user-data, patch, empty-tickets and settings modes, plus the
 * exit codes for bad arguments. Each test takes a fresh folder from NewFolder so runs share no
 * files. Run executes the migrator assembly in a new AppDomain that is unloaded afterwards, and
 * results are read back over SQLite with Scalar and SourceDatabase.CountRows.
 */
using System.Data.SQLite;
using System.Xml.Linq;
using Dorleria.NetExam.Infrastructure.Shared;
using Xunit;

namespace NetExam.Migrator.Tests;

[Trait("Category", "NativeSqlite")]
public class MigratorTests(SourceDatabase source) : IClassFixture<SourceDatabase>
{
    /// <summary>
    /// In user-data mode these tables must keep every source row.
    /// </summary>
    private static readonly string[] UserTables = { "School", "Instructors", "Groups", "Students", "InstructorsToGroupsLinks", "Exam",
        "ExamQuestion", "ExamStudents", "TestResults", "ShadowAnswers", "InstructorTickets", "ImageMappings" };

    /// <summary>Runs the program's Main in a domain of its own, as a new process of the program would (EF builds its model, and so the schema, once per domain).</summary>
    private static int Run(params string[] args)
    {
        // The assembly holding Context is the migrator executable. Its folder is the domain's base
        // so the program's dependencies resolve from there.
        var exe = typeof(Context).Assembly.Location;
        var domain = AppDomain.CreateDomain("migrator", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(exe) });
        try
        {
            // ExecuteAssembly returns the exit code of the program's Main.
            return domain.ExecuteAssembly(exe, args);
        }
        finally
        {
            // Unloaded in finally, so a throwing run still releases the domain.
            AppDomain.Unload(domain);
        }
    }

    private static object Scalar(string file, string sql)
    {
        using var connection = new SQLiteConnection($"Data Source={file}");
        connection.Open();
        // Returns the first column of the first row of the result.
        return new SQLiteCommand(sql, connection).ExecuteScalar();
    }

    [Fact]
    public void AllCopiesEveryTableWithItsRows()
    {
        var folder = source.NewFolder();
        var target = Path.Combine(folder, "database.sqlite3");

        Assert.Equal(0, Run("--mode", "all", "--sdf", Path.Combine(folder, "database.sdf"), "--sqlite", target));

        var expected = SourceDatabase.CountRows(Path.Combine(folder, "database.sdf"));
        Assert.Equal(expected, SourceDatabase.CountRows(target));
        // Every table except sqlite_sequence has at least one row, so matching counts show real
        // copying.
        Assert.All(expected.Where(t => t.Key != "sqlite_sequence"), t => Assert.True(t.Value > 0, t.Key));
        Assert.Equal("Автошкола", Scalar(target, "SELECT name FROM School"));
    }

    [Fact]
    public void DeleteSourceDeletesTheGivenSdfOnlyAfterACompleteCopy()
    {
        var folder = source.NewFolder();
        var sdf = Path.Combine(folder, "database.sdf");
        // After a complete copy, --delete-source removes the given .sdf file.
        Assert.Equal(0, Run("--mode", "all", "--delete-source", "--sdf", sdf, "--sqlite", Path.Combine(folder, "database.sqlite3")));
        Assert.False(File.Exists(sdf));

        // a table that cannot be copied (a value that does not read) fails the run and keeps the source
        folder = source.NewFolder();
        sdf = Path.Combine(folder, "database.sdf");
        using (var connection = new SQLiteConnection($"Data Source={sdf}"))
        {
            connection.Open();
            // Text 'x' in the numeric ordinalNumber column makes that table fail to read, so the
            // run exits with 1 and the source file stays.
            new SQLiteCommand("UPDATE ShadowAnswers SET ordinalNumber = 'x'", connection).ExecuteNonQuery();
        }
        Assert.Equal(1, Run("--mode", "all", "--delete-source", "--sdf", sdf, "--sqlite", Path.Combine(folder, "database.sqlite3")));
        Assert.True(File.Exists(sdf));
    }

    [Fact]
    public void UserDataCopiesOnlyTheUserPart()
    {
        var folder = source.NewFolder();
        var target = Path.Combine(folder, "database.sqlite3");

        Assert.Equal(0, Run("--mode", "user-data", "--sdf", Path.Combine(folder, "database.sdf"), "--sqlite", target));

        var rows = SourceDatabase.CountRows(target);
        var expected = SourceDatabase.CountRows(Path.Combine(folder, "database.sdf"));
        Assert.All(UserTables, t => Assert.Equal(expected[t], rows[t]));
        // Content tables exist in the target but stay empty, and SystemRegistry is not created at
        // all.
        Assert.All(new[] { "DBVERSION", "TestType", "TicketCategories", "TestTypesToTicketCategoriesLinks", "QuestionCategories" }, t => Assert.Equal(0, rows[t]));
        Assert.False(rows.ContainsKey("SystemRegistry"));
        // The fixture has one read-only and one user-owned row of each kind. Only the user-owned
        // image, ticket and question are copied, together with the question's two answers.
        Assert.Equal((1L, 1L, 1L, 2L), (rows["Images"], rows["Tickets"], rows["Questions"], rows["Answers"]));
        Assert.Equal("Мой тест", Scalar(target, "SELECT name FROM Tickets"));
        Assert.Equal(true, Scalar(target, "SELECT isUserOwner FROM Images"));
    }

    [Fact]
    public void PatchLeavesAMigratedFolderAsItIsAndDropsAContentOnlyOne()
    {
        var migrated = source.NewFolder();
        var sqlite = Path.Combine(migrated, "database.sqlite3");
        // An existing database.sqlite3 marks the folder as already migrated. Patch then changes
        // neither that file nor database.sdf.
        File.WriteAllText(sqlite, "already migrated");

        Assert.Equal(0, Run("--mode", "patch", "--delete-source", migrated));

        Assert.Equal("already migrated", File.ReadAllText(sqlite));
        Assert.True(File.Exists(Path.Combine(migrated, "database.sdf")));

        var contentOnly = source.NewFolder();
        // After the rename the folder holds only content.sdf, and patch with --delete-source
        // leaves the folder with no files.
        File.Move(Path.Combine(contentOnly, "database.sdf"), Path.Combine(contentOnly, "content.sdf"));

        Assert.Equal(0, Run("--mode", "patch", "--delete-source", contentOnly));

        Assert.Empty(Directory.GetFiles(contentOnly));
    }

    [Fact]
    public void EmptyTicketsWritesTheNoneCategoryAndTestType()
    {
        var target = Path.Combine(source.NewFolder(), "Tickets.sqlite3");

        Assert.Equal(0, Run("--mode", "empty-tickets", "--sqlite", target));

        // The empty tickets database uses NoneId as the test type's id and in both link columns.
        var none = SourceDatabase.NoneId;
        Assert.Equal("none", Scalar(target, "SELECT name FROM TicketCategories"));
        Assert.Equal("none", Scalar(target, "SELECT name FROM TestType"));
        Assert.Equal(none, Scalar(target, "SELECT id FROM TestType"));
        Assert.Equal(none, Scalar(target, "SELECT ticketCategory_id FROM TestTypesToTicketCategoriesLinks"));
        Assert.Equal(none, Scalar(target, "SELECT testType_id FROM TestTypesToTicketCategoriesLinks"));
    }

    [Fact]
    public void SettingsRewritesTheThreePaths()
    {
        XNamespace ns = "http://tempuri.org/SettingsFile.xsd";
        var file = Path.Combine(source.NewFolder(), "NetExamSettings.stts");
        new XDocument(new XElement(ns + "SettingsFile", new XElement(ns + "Settings",
            new XElement(ns + "DBPath", @"C:\old\database.sdf"), new XElement(ns + "DBUserTheoryPath", @"C:\old\theory.sdf"), new XElement(ns + "Port", "5000")))).Save(file);

        // Settings mode takes the settings file, then the database, user theory and tickets paths.
        Assert.Equal(0, Run("--mode", "settings", file, "/new/database.sqlite3", "/new/UserTheoryDB.sqlite3", "/new/Tickets.sqlite3"));

        var settings = XDocument.Load(file).Root.Element(ns + "Settings");
        // DBPath and DBUserTheoryPath are replaced, Port keeps its value, and the tickets path is
        // added as a fourth element after Port.
        Assert.Equal(new[] { "/new/database.sqlite3", "/new/UserTheoryDB.sqlite3", "5000", "/new/Tickets.sqlite3" },
            settings.Elements().Select(e => e.Value));
    }

    [Fact]
    public void BadArgumentsWriteNothing()
    {
        var folder = source.NewFolder();
        var target = Path.Combine(folder, "database.sqlite3");

        // Combining --silent with --not-close is rejected with exit code 1, as is a missing source
        // file below.
        Assert.Equal(1, Run("--mode", "all", "--silent", "--not-close", "--sdf", Path.Combine(folder, "database.sdf"), "--sqlite", target));
        Assert.Equal(1, Run("--mode", "all", "--sdf", Path.Combine(folder, "missing.sdf"), "--sqlite", target));
        // An unknown mode, or a mode given without --mode, still exits with 0 but writes nothing.
        Assert.Equal(0, Run("--mode", "everything", "--sdf", Path.Combine(folder, "database.sdf"), "--sqlite", target));
        Assert.Equal(0, Run("all", "--sdf", Path.Combine(folder, "database.sdf"), "--sqlite", target));

        // None of the four runs created the target file.
        Assert.False(File.Exists(target));
    }
}
