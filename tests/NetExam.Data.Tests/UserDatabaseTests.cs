/*
 * Copies the shipped content.sqlite3 into a fresh temporary folder as database.sqlite3, then
 * writes entity graphs through NetExamDbContext and reads them back. TempDatabase is an xUnit
 * class fixture, so both tests share one copy and use new Guids for their rows. Each test writes
 * in one context and reads in a fresh one, so the results come from the database and not from
 * objects the first context still tracks.
 */
using System.Data.Entity;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Xunit;

namespace NetExam.Data.Tests;

/// <summary>
/// The shipped content.sqlite3 (the lookup data) in a temporary folder; EF builds the model (and so the other tables)
/// once per process.
/// </summary>
public sealed class TempDatabase : IDisposable
{
    /// <summary>
    /// A new Guid in "N" format, 32 hex digits, gives each fixture its own folder.
    /// </summary>
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "netexam-" + Guid.NewGuid().ToString("N"));
    public string ConnectionString => $"Data Source={Path.Combine(Folder, "database.sqlite3")}";

    public TempDatabase()
    {
        Directory.CreateDirectory(Folder);
        // The folder was just created, so the target file cannot already exist for File.Copy.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "content.sqlite3"), Path.Combine(Folder, "database.sqlite3"));
    }

    public NetExamDbContext Open() => new(ConnectionString);
    /// <summary>
    /// Deletes the folder recursively, including the database file.
    /// </summary>
    public void Dispose() => Directory.Delete(Folder, true);
}

[Trait("Category", "NativeSqlite")]
public class UserDatabaseTests(TempDatabase db) : IClassFixture<TempDatabase>
{
    /// <summary>
    /// Only adds the instructor to the context; the caller's SaveChanges writes it together with
    /// the rest of the graph.
    /// </summary>
    private Instructor AddInstructor(NetExamDbContext ctx, string nick)
    {
        var user = new Instructor { Id = Guid.NewGuid(), Nick = nick, Password = "secret", UserType = -1 };
        ctx.Instructors.Add(user);
        return user;
    }

    [Fact]
    public void GroupWithStudentsIsWrittenAndReadBack()
    {
        var group = new Group { Id = Guid.NewGuid(), Name = "Группа 1", Created = new DateTime(2024, 3, 1) };
        group.Students.Add(new Student { Id = Guid.NewGuid(), LastName = "Иванов", FirstName = "Иван", MidName = "Иванович", Code = 1, Birthday = new DateTime(2000, 5, 6) });
        // The second student has no Birthday; only the birthday of the student with Code 1 is
        // checked.
        group.Students.Add(new Student { Id = Guid.NewGuid(), LastName = "Петров", FirstName = "Пётр", MidName = "Петрович", Code = 2 });
        using (var ctx = db.Open())
        {
            ctx.Groups.Add(group);
            ctx.InstructorsToGroupsLinks.Add(new InstructorsToGroupsLink { Id = Guid.NewGuid(), Group = group, Instructor = AddInstructor(ctx, "teacher") });
            ctx.SaveChanges();
        }

        using var read = db.Open();
        // EF6 Include with Select loads the group's links together with the instructor of each
        // link.
        var stored = read.Groups.Include(g => g.Students).Include(g => g.InstructorsToGroupsLinks.Select(l => l.Instructor)).Single(g => g.Id == group.Id);
        // Ordering by Code makes the order fixed: 1 gives Иванов and 2 gives Петров.
        Assert.Equal(new[] { "Иванов", "Петров" }, stored.Students.OrderBy(s => s.Code).Select(s => s.LastName));
        Assert.Equal(new DateTime(2000, 5, 6), stored.Students.Single(s => s.Code == 1).Birthday);
        Assert.Equal("teacher", stored.InstructorsToGroupsLinks.Single().Instructor.Nick);
    }

    [Fact]
    public void ExamWithAnswersAndResultsIsWrittenAndReadBack()
    {
        var examId = Guid.NewGuid();
        var student = new Student { Id = Guid.NewGuid(), LastName = "Сидоров", FirstName = "Олег", MidName = "Ильич", Code = 7 };
        using (var ctx = db.Open())
        {
            var inspector = AddInstructor(ctx, "inspector");
            var testType = new TestType { Id = Guid.NewGuid(), Name = "ПДД" };
            // Category «B» is taken from the lookup data in the shipped file, not created here.
            var category = ctx.StudentCategories.Single(c => c.Name == "B");
            ctx.Groups.Add(new Group { Id = Guid.NewGuid(), Name = "Группа 2", Created = DateTime.Today, Students = { student } });
            var exam = new Exam { Id = examId, Instructor = inspector, Dt = new DateTime(2024, 4, 2, 10, 0, 0), ErrorCount = 2, TimeLimitInMinutes = 20 };
            ctx.Exams.Add(exam);
            ctx.StudentToExams.Add(new StudentToExam { Id = Guid.NewGuid(), Exam = exam, Student = student });
            for (var i = 0; i < 3; i++)
                ctx.ExamStudents.Add(new ExamStudent { Id = Guid.NewGuid(), Exam = exam, Student = student, TestingNum = 1, QuestionId = Guid.NewGuid(), AnswerNumber = (i + 1).ToString(), IsCorrect = i != 1 });
            ctx.ExamArchive.Add(new ExamArchiveEntry { Id = Guid.NewGuid(), Exam = exam, Student = student, Instructor = inspector, TestType = testType, FirstName = "Олег",
                MiddleName = "Ильич", LastName = "Сидоров", InspectorFirstName = "", InspectorMiddleName = "", InspectorLastName = "", ExamResult = true, AttemptNumber = 1, ElapsedTime = TimeSpan.FromMinutes(12) });
            ctx.TestResults.Add(new TestResult { Id = Guid.NewGuid(), Exam = exam, Student = student, TestType = testType, Category = category, TestingNum = 1, TestDt = exam.Dt });
            ctx.SaveChanges();
            // the services' raw-SQL archive step runs through the context on the Gen-A tables
            Assert.Equal(3, ctx.ExecuteNonQuery("INSERT INTO [ExamStudentsArchive] ([id], [exam_id], [testing_num], [student_id], [question_id], [isBonus], [isCorrect], [answerNumber]) " +
                "SELECT [id], [exam_id], [testing_num], [student_id], [question_id], [isBonus], [isCorrect], [answerNumber] FROM [ExamStudents]"));
        }

        using var read = db.Open();
        var stored = read.Exams.Include(e => e.ExamStudents).Include(e => e.ArchiveEntries).Include(e => e.TestResults.Select(r => r.Category)).Single(e => e.Id == examId);
        // Only InstructorId is read from the exam; the nick is looked up separately in
        // Instructors.
        Assert.Equal((20, 2, "inspector"), (stored.TimeLimitInMinutes, stored.ErrorCount, read.Instructors.Single(i => i.Id == stored.InstructorId).Nick));
        Assert.Equal(2, stored.ExamStudents.Count(a => a.IsCorrect && a.StudentId == student.Id));
        Assert.Equal((true, TimeSpan.FromMinutes(12)), (stored.ArchiveEntries.Single().ExamResult, stored.ArchiveEntries.Single().ElapsedTime));
        Assert.Equal("B", stored.TestResults.Single().Category.Name);
        Assert.Equal(student.Id, read.StudentToExams.Single(s => s.ExamId == examId).StudentId);
        // All three copied rows keep this exam's id in the archive table.
        Assert.Equal(3, read.ExamStudentsArchive.Count(a => a.ExamId == examId));
    }
}
