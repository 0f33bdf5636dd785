using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.TestGenerator;
using Moq;
using SharedNetExam.WCF;
using Xunit;

namespace NetExam.Services.Tests;

/// <summary>The inspector's exam archive (ArchivePage) and the print form's protocol, over exams saved
/// as a session saves them (ExamService.SaveTest with the answers of a ticket from the official content).</summary>
[Collection(nameof(ServicesFixture)), Trait("Category", "NativeSqlite")]
public class ArchiveTests(ServicesFixture app)
{
    private IExamService Exams => app.Resolve<IExamService>();
    private IExamStudentService ExamStudents => app.Resolve<IExamStudentService>();

    private Student AddStudent(string lastName)
    {
        var group = new Group { Id = Guid.NewGuid(), Name = "Группа " + lastName, Created = DateTime.Now };
        app.Resolve<IGroupService>().AddGroup(group);
        var student = new Student { Id = Guid.NewGuid(), LastName = lastName, FirstName = "Иван", MidName = "Иванович", GroupId = group.Id, Birthday = new DateTime(2000, 1, 1) };
        var students = app.Resolve<IStudentService>();
        students.AddStudent(student);
        students.SaveChanges();
        return student;
    }

    /// <summary>An exam held now (or on the given day) by the logged-in user.</summary>
    private Exam AddExam(Instructor by, int metodik = 1, int errorCount = 2, DateTime? dt = null)
    {
        var exam = new Exam { Id = Guid.NewGuid(), InstructorId = by.Id, Dt = dt ?? DateTime.Now, Metodik = metodik, ErrorCount = errorCount, TimeLimitInMinutes = 20 };
        Exams.AddExam(exam);
        Exams.SaveChanges();
        return exam;
    }

    /// <summary>A ticket of official questions, the given ones answered wrong, as the client sends it back.</summary>
    private TicketContract Ticket(int questions, int wrong)
    {
        // IOfficialDbService resolves to a mock. Each question id is set up so that a lookup by
        // that id finds it.
        var official = Mock.Get(app.Resolve<IOfficialDbService>());
        var ticket = new TicketContract { ID = Guid.NewGuid() };
        for (var i = 0; i < questions; i++)
        {
            var id = Guid.NewGuid();
            official.Setup(o => o.GetQuestionById(id)).Returns(new Question { Id = id, PrivateId = id, OriginalNum = i });
            // The first `wrong` questions are answered wrong: the user selects answer 1 while
            // answer 0 is the correct one.
            var correct = i >= wrong;
            ticket.Questions.Add(new QuestionContract
            {
                ID = id, Num = i + 1, IsAnswerCorrect = correct,
                Answers = { new AnswerContract { QuestionID = id, Num = 0, IsCorrect = true, IsUserSelected = correct }, new AnswerContract { QuestionID = id, Num = 1, IsUserSelected = !correct } }
            });
        }
        return ticket;
    }

    /// <summary>Saves the answers as TestViewModel does at the end of a student's test.</summary>
    private void Save(Student student, Exam exam, int wrong, List<QuestionContract> bonus = null) =>
        Assert.True(Exams.SaveTest(student, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(1), exam, Ticket(20, wrong).Questions.ToList(), bonus, new List<TestingBlock>(), wrong < 2));

    [Fact]
    public void ArchiveListsInspectorsExamsWithTheirStudentsAndTheProtocolTakesTheInspectorsDay()
    {
        var inspector = app.AddUser("inspector-archive", UserTypesEnum.Inspector);
        var other = app.AddUser("inspector-other", UserTypesEnum.Inspector);
        var teacher = app.AddUser("teacher-archive", UserTypesEnum.Instructor);
        var passed = AddStudent("Сдавший");
        var failed = AddStudent("Несдавший");

        app.LogIn(teacher);
        // Held by an instructor rather than an inspector, so the archive does not list it.
        var training = AddExam(teacher);
        Save(passed, training, wrong: 0);

        app.LogIn(inspector);
        var morning = AddExam(inspector);
        Save(passed, morning, wrong: 1);
        Save(failed, morning, wrong: 2);
        var afternoon = AddExam(inspector);
        Save(failed, afternoon, wrong: 0);
        // Held on the previous day, so the protocol for today leaves it out.
        var yesterday = AddExam(inspector, dt: DateTime.Now.AddDays(-1));
        Save(passed, yesterday, wrong: 0);
        app.LogIn(other);
        var othersExam = AddExam(other);
        Save(passed, othersExam, wrong: 0);

        // the archive: inspectors' exams only, each with its students; a name narrows them
        var archive = Exams.GetNotEmptyExams().Select(e => e.Id).ToList();
        Assert.Contains(morning.Id, archive);
        Assert.Contains(othersExam.Id, archive);
        Assert.DoesNotContain(training.Id, archive);
        Assert.Equal(new[] { "Несдавший Иван Иванович", "Сдавший Иван Иванович" },
            ExamStudents.GetExamStudentsByExamId(morning.Id).Select(s => s.Student).Distinct().Select(s => s.Name).OrderBy(n => n));
        // Upper-casing makes the search ignore case. "СДАВШИЙ" does not contain "НЕСДАВ", so only
        // the failed student's exams match.
        var named = ExamStudents.GetExamStudentsByExamIds(archive).Where(s => s.Student.Name.ToUpper().Contains("НЕСДАВ")).Select(s => s.ExamId).Distinct();
        Assert.Equal(new[] { morning.Id, afternoon.Id }.OrderBy(g => g), named.OrderBy(g => g));

        // pass or fail (method 1 with 2 errors allowed: fewer than 2 passes); the archive entry of each attempt
        Assert.True(Exams.ExamIsCorrect(morning, passed));
        Assert.False(Exams.ExamIsCorrect(morning, failed));
        Assert.Equal((true, false), (Exams.GetExamArchive(morning, passed).ExamResult, Exams.GetExamArchive(morning, failed).ExamResult));
        // The afternoon exam is the failed student's second saved attempt.
        Assert.Equal(2, Exams.GetExamArchive(afternoon, failed).AttemptNumber);
        Assert.True(Exams.GetExamArchive(training, passed).ExamResult); // kept for the instructor's report, not listed

        // the protocol (PrintForm.Btn_Print_Protokol_Click): every archive entry of the inspector's exams of that day
        var entry = morning.ArchiveEntries.First();
        // Same inspector and same date: this picks the morning and afternoon exams and skips
        // yesterday's and the other inspector's.
        var day = Exams.GetNotEmptyExams().Where(x => x.InstructorId == entry.InstructorId && x.Dt.Date == morning.Dt.Date).ToList();
        // false sorts before true, so the morning entries come first, ordered by name.
        var rows = day.SelectMany(x => x.ArchiveEntries).Select(r => (r.StudentDisplayName, r.ExamId)).OrderBy(r => r.ExamId == afternoon.Id).ThenBy(r => r.StudentDisplayName);
        Assert.Equal(new[] { ("Несдавший Иван Иванович", morning.Id), ("Сдавший Иван Иванович", morning.Id), ("Несдавший Иван Иванович", afternoon.Id) }, rows);
        Assert.Equal(inspector.Id, entry.InstructorId);
    }

    [Fact]
    public void ResultFollowsTheMethodsErrorLimitAndTheAdditionalBlock()
    {
        var inspector = app.AddUser("inspector-rules", UserTypesEnum.Inspector);
        app.LogIn(inspector);
        var student = AddStudent("Пересдающий");

        // method 2 allows as many errors as the limit, method 1 fewer
        var lenient = AddExam(inspector, metodik: 2, errorCount: 2);
        // Two wrong answers with a limit of two pass under method 2. The same answers under method
        // 1 fail.
        Save(student, lenient, wrong: 2);
        Assert.True(Exams.ExamIsCorrect(lenient, student));
        var strict = AddExam(inspector, metodik: 1, errorCount: 2);
        Save(student, strict, wrong: 2);
        Assert.False(Exams.ExamIsCorrect(strict, student));

        // with an additional block its answers alone decide
        var withBonus = AddExam(inspector, metodik: 1, errorCount: 2);
        Save(student, withBonus, wrong: 1, bonus: Ticket(5, wrong: 0).Questions.ToList());
        Assert.True(Exams.ExamIsCorrect(withBonus, student));
        var failedBonus = AddExam(inspector, metodik: 1, errorCount: 2);
        // Although one main error is under the limit, one wrong additional answer fails the exam.
        Save(student, failedBonus, wrong: 1, bonus: Ticket(5, wrong: 1).Questions.ToList());
        Assert.False(Exams.ExamIsCorrect(failedBonus, student));
    }
}
