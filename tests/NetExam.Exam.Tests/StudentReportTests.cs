/*
 * Checks the student report opened from the group list for a ticket a PC finished, in the default
 * product and in a second product configuration. OpenReport captures the dialog's view model
 * through app.Dialog. Tree flattens the filter's day, kind and test levels into strings, and Show
 * picks the first test and displays its report. Export runs the RTF export and reads back the one
 * new file in the temp folder. Each test stores its session in m_session so Dispose can end it,
 * clear the dialog hook and switch back to the default product before the next test uses the
 * shared fixture.
 */
using Regex = System.Text.RegularExpressions.Regex;
using Catel.IoC;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.ViewModels;
using NetExam.Tests.Catalogizer;
using SharedNetExam;
using SharedNetExam.WCF;
using Xunit;

namespace NetExam.Exam.Tests;

/// <summary>
/// A student's results report (the Students list's «Отчет»: PrintStudentFormViewModel with its filter and
/// StudentReportViewModel) in each product, over the ticket a PC answered in the instructor's session, and its export.
/// </summary>
[Collection(nameof(ExamFixture)), Trait("Category", "NativeSqlite")]
public sealed class StudentReportTests(ExamFixture app) : IDisposable
{
    /// <summary>
    /// Set by each test so Dispose can end that session.
    /// </summary>
    private TestControlViewModel m_session;

    /// <summary>The student's «Отчет» from the instructor page's student list.</summary>
    private PrintStudentFormViewModel OpenReport(Guid student)
    {
        PrintStudentFormViewModel form = null;
        // The hook records whatever view model is shown as a dialog and returns true, so
        // ReportCommand below leaves the report form in this variable.
        app.Dialog = vm => { form = (PrintStudentFormViewModel)vm; return true; };
        var groups = app.Create<GroupListViewModel>();
        groups.SelectedGroup = groups.GroupViewModelList.Single(g => g.Id == app.Group.Id);
        // Single fails unless the selected group lists this student exactly once.
        groups.StudentViewModelList.Single(s => s.Student.Id == student).ReportCommand.Execute();
        return form;
    }

    /// <summary>
    /// Each test name is split on '/', trimmed and sorted, so the string does not depend on part
    /// order. For example, "ММС/ВВП" becomes "ВВП / ММС".
    /// </summary>
    private static string[] Tree(PrintStudentFormFilterViewModel filter) => filter.TestList.SelectMany(day => day.Children.Select(kind =>
        $"{day.Name}: {kind.Name}: " + string.Join(", ", kind.Children.Select(t => string.Join(" / ", t.Name.Split('/').Select(n => n.Trim()).OrderBy(n => n)))))).ToArray();

    private static List<ReportQuestionBlockViewModel> Show(PrintStudentFormViewModel form)
    {
        // Each test leaves one session for its student, so the first test of the first kind of the
        // first day is that session's ticket.
        form.PrintStudentFormFilterViewModel.SelectedTest = form.PrintStudentFormFilterViewModel.TestList[0].Children[0].Children[0];
        form.ShowReportAndCloseFilterPanelCommand.Execute();
        Assert.False(form.PrintStudentFormFilterViewModel.IsExpanded);
        // The first entry of each block's QuestionList is not a question. That is why the tests
        // skip it and count questions as Count - 1.
        return form.StudentReportViewModel.ReportTestProcessControlViewModel.QuestionBlockListViewModel.Cast<ReportQuestionBlockViewModel>().ToList();
    }

    [Fact]
    public async Task DrivingSchoolReportShowsTheTicketAndBonusQuestionsOfASessionAndExportsThem()
    {
        var student = app.AddStudent("Отчётов");
        var session = m_session = app.StartSession(settings =>
        {
            settings.SelectedTestingType = settings.TestingTypes.Single(t => t.Type == ETestTypes.Ticket);
            settings.TestTimeout = 20;
            settings.AcceptedErrors = 2;
        });
        var (slot, pc) = ExamFixture.Connect(session);
        await app.StartPc(session, slot, pc, student);
        // One wrong answer is within the 2 accepted errors, so a bonus ticket follows.
        pc.Answer(wrongCount: 1);
        Assert.Equal(ClientTestingStatus.TryMore, pc.Finish());
        pc.StartBonus();
        pc.AnswerBonus(wrongCount: 0);
        Assert.Equal(ClientTestingStatus.Success, pc.FinishBonus());
        Assert.True(slot.IsSaved);

        var form = OpenReport(student);
        var filter = form.PrintStudentFormFilterViewModel;
        Assert.Equal([$"{DateTime.Today.ToShortDateString()}: По билетам: {ContentFile.PackName}"], Tree(filter));
        // Unchecking tickets empties the tree, and rechecking restores it. Show needs TestList[0]
        // to exist.
        filter.IsTicketsChecked = false;
        Assert.Empty(filter.TestList);
        filter.IsTicketsChecked = true;

        // the ticket as the PC got it, the first answer wrong, then the additional block
        var blocks = Show(form);
        var report = form.StudentReportViewModel;
        Assert.Equal(("По билетам", "ЗАЧТЕНО"), (report.TestingType.Name, report.Result));
        Assert.True(report.ElapsedTime < TimeSpan.FromMinutes(1));
        Assert.Equal([ContentFile.PackName, "Дополнительные вопросы"], blocks.Select(b => b.Name));
        Assert.Equal(pc.Ticket.Questions.Select(q => q.QuestionText), blocks[0].QuestionList.Skip(1).Select(q => q.Text));
        // Only the first question was answered wrong, so index 0 is false and the other 19 are
        // true.
        Assert.Equal(Enumerable.Range(0, 20).Select(i => i > 0), blocks[0].QuestionList.Skip(1).Select(q => q.IsAnswerCorrect));
        Assert.Equal(pc.BonusTicket.Questions.Select(q => q.QuestionText), blocks[1].QuestionList.Skip(1).Select(q => q.Text));

        var text = Export(form);
        Assert.Contains("Отчётов Иван Иванович", text);
        Assert.Contains("По билетам", text);
    }

    [Fact]
    public async Task GimsReportShowsTheShipTypeAndRegionBlocksOfASessionWithTheAnswersAndExportsThem()
    {
        // Switches the fixture to the second product; Dispose switches it back.
        app.UseProduct(new WeltetorProductConfiguration());
        var student = app.AddStudent("Лодкин");
        var session = m_session = app.StartSession(vm =>
        {
            // This product's settings view model has its own type, so it is cast to reach ship
            // types and regions.
            var settings = (GimsTestSettingsViewModel)vm;
            settings.SelectedTestingType = settings.TestingTypes.Single(t => t.Type == ETestTypes.Ticket);
            // Every ship type and region is selected, and the ticket gets questions from both.
            settings.SelectedShipTypes = settings.ShipTypes.ToList();
            settings.SelectedShipRegions = settings.ShipRegions.ToList();
        });
        var (slot, pc) = ExamFixture.Connect(session);
        await app.StartPc(session, slot, pc, student);
        // 25 questions, split 15 for the ship type and 10 for the region, as checked below.
        Assert.Equal(25, pc.Ticket.Questions.Count);
        pc.Answer(wrongCount: 2);
        // With this product's settings, two wrong answers fail at once.
        Assert.Equal(ClientTestingStatus.Fail, pc.Finish());
        Assert.True(slot.IsSaved);

        var form = OpenReport(student);
        Assert.Equal([$"{DateTime.Today.ToShortDateString()}: По билетам: ВВП / ММС"], Tree(form.PrintStudentFormFilterViewModel));

        // a block per subsection in the order the PC got them, each question with the student's answer
        var blocks = Show(form);
        Assert.Equal(("По билетам", "НЕ ЗАЧТЕНО"), (form.StudentReportViewModel.TestingType.Name, form.StudentReportViewModel.Result));
        // The sort key is false for the 15-question block and true for the 10-question one, so the
        // ship type block comes first whatever the report's order.
        Assert.Equal([("Тип судна", "ММС", 15), ("Район плавания", "ВВП", 10)], blocks.Select(b => (b.SectionName, b.Name, b.QuestionList.Count - 1)).OrderBy(b => b.Item3 == 10));
        var questions = blocks.SelectMany(b => b.QuestionList.Skip(1)).ToList();
        Assert.Equal(pc.Ticket.Questions.Select(q => q.QuestionText), questions.Select(q => q.Text));
        // The first two questions were answered wrong.
        Assert.Equal(Enumerable.Range(0, 25).Select(i => i > 1), questions.Select(q => q.IsAnswerCorrect));
        var wrong = questions[0];
        // UpdateAnswers is called before AnswerList is read.
        wrong.UpdateAnswers();
        // The student picked "А" while "Б" is the correct answer.
        Assert.Equal([("А", false, true), ("Б", true, false), ("В", false, false)], wrong.AnswerList.Select(a => (a.AnswerText, a.IsCorrect, a.IsUserSelected)));

        var text = Export(form);
        Assert.Contains("Лодкин Иван Иванович", text);
        Assert.Contains("Тип судна: ММС", text);
        Assert.Contains("Район плавания: ВВП", text);
    }

    private static string Export(PrintStudentFormViewModel form)
    {
        // Temp-folder RTF files are snapshotted before the export, so the new report is found by
        // difference. Assert.Single fails unless exactly one new file appears.
        var before = Directory.GetFiles(Path.GetTempPath(), "*.rtf").ToHashSet();
        form.ExportReportCommand.Execute();
        var rtf = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.GetTempPath(), "*.rtf").Except(before)));
        return Regex.Replace(rtf, @"\\u(-?\d+)\?", m => ((char)short.Parse(m.Groups[1].Value)).ToString());
    }

    public void Dispose()
    {
        // Clears the dialog hook so later tests do not feed this test's capture.
        app.Dialog = _ => null;
        m_session?.EndSessionCommand.Execute(); // its PCs no longer reach the next product's sessions
        // The default product is restored only when another one is active.
        if (app.Locator.ResolveType<IProductConfiguration>() is not DefaultConfiguration)
            app.UseProduct(new DefaultConfiguration());
    }
}
