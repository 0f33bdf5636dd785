using Regex = System.Text.RegularExpressions.Regex;
using Catel.IoC;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Controls.Tests;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.ViewModels;
using Moq;
using NetExam.DataAccess.DB.Entities;
using NetExam.Tests.Catalogizer;
using SharedNetExam.Legacy;
using Xunit;
using DtoQuestion = RalveVex.SharedDTO.Question;

namespace NetExam.Services.Tests;

/// <summary>
/// Job 17: a student's results report (the Students list's "Отчет": PrintStudentFormViewModel with its filter and
/// StudentReportViewModel) in each product, over exams written to the user DB as the exam keeps them, and its export.
/// </summary>
[Collection(nameof(ServicesFixture)), Trait("Category", "NativeSqlite")]
public sealed class StudentReportTests : IDisposable
{
    private readonly ServicesFixture app;
    private readonly string m_contentDir = Path.Combine(Path.GetTempPath(), "report-" + Guid.NewGuid().ToString("N"));
    private List<DtoQuestion> m_vessel, m_area;
    private Guid m_vesselSubsection, m_areaSubsection, m_theme;

    public StudentReportTests(ServicesFixture app) => this.app = app;

    private void UseGims()
    {
        Directory.CreateDirectory(m_contentDir);
        WeltetorDbService.FullDatabaseDir = m_contentDir;
        using (var file = new ContentFile(DefaultConfiguration.GetOfficialBaseConnectionString(Path.Combine(m_contentDir, WeltetorDbService.DEFAULT_WELTETOR_DB_NAME))))
        {
            m_vessel = file.Questions("Маломерное судно, вопрос", 3);
            m_area = file.Questions("Внутренние водные пути, вопрос", 2);
            var theme = file.Leaf("Тема 1", m_vessel);
            var area = file.Leaf("Тема ВВП", m_area);
            var vessel = file.Group("ММС");
            vessel.ChildLeafGroups.Add(theme.StableId);
            file.Update(vessel);
            var waters = file.Group("ВВП");
            waters.ChildLeafGroups.Add(area.StableId);
            file.Update(waters);
            file.Group("Экзамен. ГИМС.", file.Group("Тип судна", vessel.StableId).StableId, file.Group("Район плавания", waters.StableId).StableId);
            (m_vesselSubsection, m_areaSubsection, m_theme) = (vessel.StableId, waters.StableId, theme.StableId);
        }

        app.UseProduct(new WeltetorProductConfiguration(), app.Resolve<IUserTicketDbService>());
    }

    /// <summary>One test as the exam keeps it: the exam, its archive entry, per question the answer and its GIMS part.</summary>
    private void SaveTest(Instructor user, Student student, ETestProcedures procedure, DateTime when, bool passed,
        params (Guid Subsection, Guid? Theme, DtoQuestion Question, int Answer)[] answers)
    {
        var exam = new Exam { Id = Guid.NewGuid(), InstructorId = user.Id, Dt = when, Metodik = (int)procedure };
        app.Resolve<IExamService>().AddExam(exam);
        var archive = new ExamArchiveEntry { Id = Guid.NewGuid(), ExamId = exam.Id, StudentId = student.Id, InstructorId = user.Id, ExamResult = passed,
            InspectorLastName = user.LastName, InspectorFirstName = user.FirstName, InspectorMiddleName = user.MidName,
            LastName = student.LastName, FirstName = student.FirstName, MiddleName = student.MidName, Elapsed = TimeSpan.FromMinutes(12).Ticks, Birthday = when };
        app.Resolve<IUserDbService>().AddExamArchive(archive);
        var blocks = answers.Select(a => a.Subsection).Distinct().ToList();
        for (var i = 0; i < answers.Length; i++)
        {
            var (subsection, theme, question, answer) = answers[i];
            var examStudent = new ExamStudent { Id = Guid.NewGuid(), ExamId = exam.Id, StudentId = student.Id, TestingNum = 1, QuestionId = question.Id,
                AnswerNumber = answer.ToString(), IsCorrect = answer + 1 == question.CorrectAnswer };
            app.Resolve<IExamStudentService>().AddExamStudent(examStudent);
            app.Resolve<IExamStudentGimsService>().AddExamStudent(new ExamStudentGims { Id = Guid.NewGuid(), ExamStudentId = examStudent.Id, ExamArchiveId = archive.Id,
                BlockNum = blocks.IndexOf(subsection), SubsectionId = subsection, ThemeId = theme, OrderNum = i, QuestionName = (i + 1).ToString() });
        }
        app.Resolve<IExamService>().SaveChanges();
    }

    private Student AddStudent(Instructor user)
    {
        var userDb = app.Resolve<IUserDbService>();
        var group = new Group { Id = Guid.NewGuid(), Name = "Группа ГИМС", Created = DateTime.Now };
        userDb.AddGroup(group, user);
        var student = new Student { Id = Guid.NewGuid(), GroupId = group.Id, LastName = "Лодкин", FirstName = "Пётр", MidName = "Ильич" };
        userDb.AddStudent(student);
        userDb.SaveChanges();
        return student;
    }

    [Fact]
    public void ReportListsTheStudentsTestsNarrowedByTheFilterShowsEachAnswerAndExportsAnRtfFile()
    {
        UseGims();
        var user = app.AddUser("teacher-report", UserTypesEnum.Instructor);
        app.LogIn(user);
        var student = AddStudent(user);
        var (march, april) = (new DateTime(2024, 3, 1).ToShortDateString(), new DateTime(2024, 4, 10).ToShortDateString());
        SaveTest(user, student, ETestProcedures.TestByTickets, new DateTime(2024, 3, 1, 10, 0, 0), false,
            (m_vesselSubsection, null, m_vessel[0], 1), (m_vesselSubsection, null, m_vessel[1], 0), (m_areaSubsection, null, m_area[0], 2));
        SaveTest(user, student, ETestProcedures.TopicTest, new DateTime(2024, 4, 10, 9, 0, 0), true,
            (m_vesselSubsection, m_theme, m_vessel[2], 1));

        var form = app.Create<PrintStudentFormViewModel>(student, new List<Student> { student });
        var filter = form.PrintStudentFormFilterViewModel;
        string[] Tree() => filter.TestList.SelectMany(day => day.Children.Select(kind => $"{day.Name}: {kind.Name}: " + string.Join(", ", kind.Children.Select(t => string.Join(" / ", t.Name.Split('/').Select(n => n.Trim()).OrderBy(n => n)))))).ToArray();
        Assert.Equal((new DateTime(2024, 3, 1), new DateTime(2024, 4, 10, 23, 59, 59)), (filter.BeginDate, filter.EndDate));
        Assert.Equal(new[] { $"{march}: По билетам: ВВП / ММС", $"{april}: По темам: ММС / Тема 1" }, Tree());

        filter.EndDate = new DateTime(2024, 3, 31);
        Assert.Equal(new[] { $"{march}: По билетам: ВВП / ММС" }, Tree());
        filter.EndDate = new DateTime(2024, 4, 30);
        filter.IsTicketsChecked = false;
        Assert.Equal(new[] { $"{april}: По темам: ММС / Тема 1" }, Tree());
        filter.IsTicketsChecked = true;

        // the ticket test: one block per subsection, each question with the student's answer, right or wrong
        filter.SelectedTest = filter.TestList[0].Children[0].Children[0];
        form.ShowReportAndCloseFilterPanelCommand.Execute();
        Assert.False(filter.IsExpanded);
        var report = form.StudentReportViewModel;
        Assert.Equal(("По билетам", "НЕ ЗАЧТЕНО", TimeSpan.FromMinutes(12)), (report.TestingType.Name, report.Result, report.ElapsedTime));
        var blocks = report.ReportTestProcessControlViewModel.QuestionBlockListViewModel.Cast<ReportQuestionBlockViewModel>().ToList();
        Assert.Equal(new[] { ("Тип судна", "ММС"), ("Район плавания", "ВВП") }, blocks.Select(b => (b.SectionName, b.Name)));
        Assert.Equal(new[] { ("1", "2", true), ("2", "1", false) },
            blocks[0].QuestionList.Skip(1).Select(q => (q.QuestionDescriptor.Name, q.QuestionNumberOrAnswerString, q.IsAnswerCorrect)));
        var answered = blocks[1].QuestionList[1];
        answered.UpdateAnswers();
        Assert.Equal(new[] { ("А", false, false), ("Б", true, false), ("В", false, true) }, answered.AnswerList.Select(a => (a.AnswerText, a.IsCorrect, a.IsUserSelected)));

        // Excel is not installed: the export falls back to an RTF file in the temporary folder
        var text = Export(form);
        Assert.Contains("Лодкин Пётр Ильич", text);
        Assert.Contains("По билетам", text);
        Assert.Contains("Тип судна: ММС", text);
        Assert.Contains("Район плавания: ВВП", text);
        Assert.Matches(@"\{\\b\\cf\d+ 2\}.*\{\\b\\cf\d+ 1\}", text);
    }

    [Fact]
    public void DrivingSchoolReportOpensFromTheStudentsReportCommandAndExports()
    {
        app.UseDrivingSchool(m_contentDir);
        var user = app.AddUser("teacher-report-pdd", UserTypesEnum.Instructor);
        app.LogIn(user);
        var student = AddStudent(user);
        // a ticket test of the category pack (the catalogizer's subsection in this content)
        var catalogizer = app.Resolve<IGimsCatalogizer>();
        var pack = catalogizer.GetSubsections(catalogizer.GetSection("Категории").StableId).Single().StableId;
        var questions = catalogizer.GetQuestionsByIdList(catalogizer.GetThemes(pack).Single().QuestionList.Take(2)).ToList();
        SaveTest(user, student, ETestProcedures.TestByTickets, new DateTime(2024, 5, 6, 10, 0, 0), true, (pack, null, questions[0], 1), (pack, null, questions[1], 0));

        PrintStudentFormViewModel form = null;
        app.Dialog = vm => { form = (PrintStudentFormViewModel)vm; return true; };
        var groups = app.Create<GroupListViewModel>();
        groups.SelectedGroup = groups.GroupViewModelList.Single(g => g.Id == student.GroupId);
        groups.StudentViewModelList.Single().ReportCommand.Execute();

        var filter = form.PrintStudentFormFilterViewModel;
        Assert.Equal($"{new DateTime(2024, 5, 6).ToShortDateString()}: По билетам: {ContentFile.PackName}",
            filter.TestList.SelectMany(day => day.Children.SelectMany(kind => kind.Children.Select(t => $"{day.Name}: {kind.Name}: {t.Name}"))).Single());
        filter.IsTicketsChecked = false;
        Assert.Empty(filter.TestList);
        filter.IsTicketsChecked = true;
        filter.SelectedTest = filter.TestList[0].Children[0].Children[0];
        form.ShowReportCommand.Execute();
        var block = (ReportQuestionBlockViewModel)Assert.Single(form.StudentReportViewModel.ReportTestProcessControlViewModel.QuestionBlockListViewModel);
        Assert.Equal(ContentFile.PackName, block.Name);
        Assert.Equal([true, false], block.QuestionList.Skip(1).Select(q => q.IsAnswerCorrect));
        Assert.Contains("По билетам", Export(form));
    }

    private static string Export(PrintStudentFormViewModel form)
    {
        var before = Directory.GetFiles(Path.GetTempPath(), "*.rtf").ToHashSet();
        form.ExportReportCommand.Execute();
        var rtf = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.GetTempPath(), "*.rtf").Except(before)));
        return Regex.Replace(rtf, @"\\u(-?\d+)\?", m => ((char)short.Parse(m.Groups[1].Value)).ToString());
    }

    public void Dispose()
    {
        app.UseFixtureServices();
        app.Dialog = _ => null;
        try { Directory.Delete(m_contentDir, true); } catch (IOException) { }
    }
}
