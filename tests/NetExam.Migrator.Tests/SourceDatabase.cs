/*
 * Builds a template database for the migrator tests in its own temp folder. It is created with
 * SqlCeEngine and filled through the EF Context with a small set of content and user rows, and a
 * SystemRegistry table is then added with plain SQL. SqlDatabaseCreator.Current is set to the
 * SQLite creator before the Context is made. NewFolder copies the template into a new subfolder as
 * database.sdf so each test works on its own copy. CountRows counts the rows of every table in a
 * file opened over SQLite, and Dispose deletes the whole root folder.
 */
using System.Data.SqlServerCe;
using System.Data.SQLite;
using Dorleria.EF.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Shared;
using Dorleria.NetExam.Infrastructure.SQLite.Sql;

namespace NetExam.Migrator.Tests;

/// <summary>
/// An old database.sdf made through the SQL Server Compact stand-in: content (read-only tickets) and user data.
/// EF creates a schema once per model, so each test copies this file into a folder of its own.
/// </summary>
public sealed class SourceDatabase : IDisposable
{
    /// <summary>
    /// The tests expect this id in the output of empty-tickets mode.
    /// </summary>
    public static readonly Guid NoneId = Guid.Parse("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF");
    /// <summary>
    /// A new GUID per fixture instance gives each test class its own root folder.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "migrator-" + Guid.NewGuid().ToString("N"));
    private string Template => Path.Combine(_root, "template.sdf");

    public SourceDatabase()
    {
        Directory.CreateDirectory(_root);
        var connectionString = $"Data Source={Template};Password=secret;Persist Security Info=True";
        new SqlCeEngine(connectionString).CreateDatabase();
        SqlDatabaseCreator.Current = new SQLiteDatabaseCreator();
        // The context is filled and disposed before a second connection adds the table that is not
        // part of the EF model.
        using (var context = new Context(new SqlCeConnection(connectionString), true)) Fill(context);

        using var connection = new SqlCeConnection(connectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        // SystemRegistry lies outside the Context's model, and user-data mode must not carry it
        // over.
        command.CommandText = "CREATE TABLE SystemRegistry (KEY NVARCHAR(512) NOT NULL PRIMARY KEY, VALUE NVARCHAR(512))";
        command.ExecuteNonQuery();
        command.CommandText = "INSERT INTO SystemRegistry (KEY, VALUE) VALUES (@key, @value)";
        command.Parameters.AddWithValue("@key", "ContentVersion");
        // This value is the same as the ContentVersion given to the DbVersion row in Fill.
        command.Parameters.AddWithValue("@value", "00000011");
        command.ExecuteNonQuery();
    }

    /// <summary>A new folder holding a copy of the database as database.sdf.</summary>
    public string NewFolder()
    {
        var folder = Path.Combine(_root, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // Each folder is new, so the copy never meets an existing file.
        File.Copy(Template, Path.Combine(folder, "database.sdf"));
        return folder;
    }

    public static Dictionary<string, long> CountRows(string file)
    {
        using var connection = new SQLiteConnection($"Data Source={file}");
        connection.Open();
        var tables = new List<string>();
        using (var command = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table'", connection))
        using (var reader = command.ExecuteReader())
            while (reader.Read()) tables.Add(reader.GetString(0));
        // Table names are bracketed in the query. COUNT(*) comes back as a 64-bit integer, hence
        // the cast to long.
        return tables.ToDictionary(t => t, t => (long)new SQLiteCommand($"SELECT COUNT(*) FROM [{t}]", connection).ExecuteScalar());
    }

    private static void Fill(Context context)
    {
        var testType = context.TestTypes.Add(new TestType { Id = Guid.NewGuid(), Name = "ПДД" });
        var category = context.TicketCategories.Add(new TicketCategory { Id = Guid.NewGuid(), Name = "B", OrdinalNum = 1 });
        context.TestTypesToTicketCategoriesLinks.Add(new TestTypesToTicketCategoriesLink { Id = Guid.NewGuid(), TestTypeId = testType.Id, TicketCategoryId = category.Id });
        context.DBVersions.Add(new DbVersion { Version = 11, ContentVersion = "00000011", UpdateTime = new DateTime(2023, 5, 1) });
        var questionCategory = context.QuestionCategories.Add(new QuestionCategory { Id = Guid.NewGuid(), Name = "Знаки", Ordinal = 1 });
        var instructor = context.Instructors.Add(new Instructor { Id = Guid.NewGuid(), Nick = "admin", Password = "admin", UserType = -1 });
        Question official = null, own = null;
        // The loop runs twice. It first adds the read-only content rows, then the user-owned ones:
        // each pass adds an image, a ticket, a question and two answers, with answer 1 marked
        // correct.
        foreach (var readOnly in new[] { true, false })
        {
            var image = context.Images.Add(new Image { Id = Guid.NewGuid(), Name = "1.png", CategoryId = questionCategory.Id, IsUserOwner = !readOnly, BigImage = new byte[] { 1, 2, 3 } });
            var ticket = context.Tickets.Add(new Ticket { Id = Guid.NewGuid(), Name = readOnly ? "Билет 1" : "Мой тест", TestTypeId = testType.Id, IsReadOnly = readOnly });
            var question = context.Questions.Add(new Question { Id = Guid.NewGuid(), Text = "Что означает знак?", IsReadOnly = readOnly, TicketId = ticket.Id, ImageId = image.Id, CategoryId = questionCategory.Id });
            for (var i = 1; i <= 2; i++)
                context.Answers.Add(new Answer { Id = Guid.NewGuid(), QuestionId = question.Id, OrdinalNumber = i, Text = "Ответ " + i, IsCorrect = i == 1 });
            if (readOnly) official = question; else own = question;
            // Only the user-owned ticket is linked to the instructor through InstructorTickets.
            if (!readOnly) context.InstructorTickets.Add(new InstructorTicket { Id = Guid.NewGuid(), InstructorId = instructor.Id, TicketId = ticket.Id, TicketCategoryId = category.Id });
        }
        context.ImageMappings.Add(new ImageMapping { SourceFileName = "a.png", TargetFileName = "b.png" });
        context.Schools.Add(new School { Id = Guid.NewGuid(), Name = "Автошкола", Inn = "7700000000", Lic = "123" });
        var group = context.Groups.Add(new Group { Id = Guid.NewGuid(), Name = "Группа 1", Created = new DateTime(2023, 9, 1) });
        context.InstructorsToGroupsLinks.Add(new InstructorsToGroupsLink { Id = Guid.NewGuid(), InstructorsId = instructor.Id, GroupsId = group.Id });
        var student = context.Students.Add(new Student { Id = Guid.NewGuid(), Name = "Иванов Иван", GroupId = group.Id, Code = 1, Birthday = new DateTime(2000, 1, 2) });
        var exam = context.Exams.Add(new Exam { Id = Guid.NewGuid(), InstructorId = instructor.Id, Dt = new DateTime(2023, 10, 1, 9, 0, 0), Metodik = 1, TimeLimit = 20 });
        // The exam question copies the text and ticket of the read-only question and points back
        // to it as OriginalQuestionId.
        var examQuestion = context.ExamQuestions.Add(new ExamQuestion { Id = Guid.NewGuid(), Text = official.Text, IsReadOnly = true, TicketId = official.TicketId, CreationTime = exam.Dt, OriginalQuestionId = official.Id });
        context.ShadowAnswers.Add(new ShadowAnswer { Id = Guid.NewGuid(), ExamQuestionId = examQuestion.Id, OrdinalNumber = 1, Text = "Ответ 1", IsCorrect = true });
        context.ExamStudents.Add(new ExamStudent { Id = Guid.NewGuid(), ExamId = exam.Id, StudentId = student.Id, QuestionId = official.Id, ExamQuestionId = examQuestion.Id, TestingNum = 1, AnswerNumber = "1", IsCorrect = true });
        // The test result refers to the user-owned question, so user data links to both kinds of
        // question.
        context.TestResults.Add(new TestResult { Id = Guid.NewGuid(), StudentId = student.Id, QuestionId = own.Id, TicketId = own.TicketId, AnwserNumber = 2, TestDt = exam.Dt, AnswerTime = 15 });
        // All rows are written in one SaveChanges call.
        context.SaveChanges();
    }

    /// <summary>
    /// Removes the root folder recursively, together with the template and every copy made by
    /// NewFolder.
    /// </summary>
    public void Dispose() => Directory.Delete(_root, true);
}
