/*
 * Exercises the instructor's exam session end to end through the shared ExamFixture. StartExam
 * adds a student, starts a ticket session with 20 minutes and 2 accepted errors, connects a client
 * PC to a slot and starts it. Each test then answers on the PC and checks three things: the PC's
 * result status, the slot's ClientStatus and IsSaved flag, and the answers stored for the student.
 * The fixture is shared through the collection, so each test uses its own student last names. The
 * inspector test logs back in as the instructor in a finally block, so later tests still run as an
 * instructor.
 */
using Dorleria.NetExam.Common;
using Catel.IoC;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.ViewModels;
using NetExamClient;
using NetExamService;
using SharedNetExam;
using SharedNetExam.WCF;
using Xunit;

namespace NetExam.Exam.Tests;

/// <summary>The instructor's session (settings, start, distribution, start of a PC) with a client PC stand-in answering.</summary>
[Collection(nameof(ExamFixture)), Trait("Category", "NativeSqlite")]
public class ExamSessionTests(ExamFixture app)
{
    /// <summary>Starts a session on tickets (2 errors allowed, 20 minutes), connects a PC, gives it the new student and starts it.</summary>
    private async Task<(TestControlViewModel Session, TestViewModel Slot, ClientPC Pc, Guid Student)> StartExam(string lastName)
    {
        var student = app.AddStudent(lastName);
        var session = app.StartSession(settings =>
        {
            // Single throws unless the settings offer exactly one ticket testing type.
            settings.SelectedTestingType = settings.TestingTypes.Single(t => t.Type == ETestTypes.Ticket);
            settings.TestTimeout = 20;
            settings.AcceptedErrors = 2;
        });
        // Connect returns both sides of one connection: the instructor's slot and the PC object
        // that answers it. Every test asserts on both.
        var (slot, pc) = ExamFixture.Connect(session);
        await app.StartPc(session, slot, pc, student);
        // ErrorCount on the PC equals the AcceptedErrors of 2 set above, which shows the settings
        // reached the PC.
        Assert.Equal((2, "B", "Комплект «М» и «А1-В»"), (pc.Student.ErrorCount, pc.Student.CategoryName, pc.Student.TicketCategory));
        // The tests rely on this count of 20 when they work out expected totals, such as 20 - 2 =
        // 18 correct.
        Assert.Equal(20, pc.Ticket.Questions.Count);
        return (session, slot, pc, student);
    }

    [Fact]
    public async Task ErrorsWithinTheLimitGiveABonusTicketAndTheExamIsSavedWithItsAnswers()
    {
        var (_, slot, pc, student) = await StartExam("Бонусов");

        // Two wrong answers equal the limit of 2 accepted errors, so the first finish gives
        // TryMore rather than Success or Fail.
        pc.Answer(wrongCount: 2);
        Assert.Equal(ClientTestingStatus.TryMore, pc.Finish());
        pc.StartBonus();
        Assert.Equal(10, pc.BonusTicket.Questions.Count);
        // While the bonus ticket is in progress, the instructor's slot shows
        // ProcessingTicketBonus.
        Assert.Equal(ClientStatus.ProcessingTicketBonus, slot.ClientViewModel.ClientStatus);
        pc.AnswerBonus(wrongCount: 0);
        Assert.Equal(ClientTestingStatus.Success, pc.FinishBonus());

        Assert.Equal(ClientStatus.Success, slot.ClientViewModel.ClientStatus);
        Assert.True(slot.IsSaved);
        var saved = app.SavedAnswers(student);
        // Main ticket answers and bonus answers are counted apart by the Bonus flag. For the main
        // ticket, 20 questions with 2 wrong leaves 18 correct.
        Assert.Equal((18, 2), (saved.Count(a => !a.Bonus && a.Correct), saved.Count(a => !a.Bonus && !a.Correct)));
        Assert.Equal((10, 0), (saved.Count(a => a.Bonus && a.Correct), saved.Count(a => a.Bonus && !a.Correct)));
        Assert.False(app.Locator.ResolveType<IExamService>().HasExamArchive(student)); // an instructor's session: still editable
    }

    [Fact]
    public async Task TooManyWrongAnswersFailAndTheTimeRunningOutEndsTheTicket()
    {
        var (_, slot, pc, student) = await StartExam("Ошибкин");
        // Three wrong answers exceed the 2 accepted errors, so the finish fails at once and no
        // bonus ticket is offered.
        pc.Answer(wrongCount: 3);
        Assert.Equal(ClientTestingStatus.Fail, pc.Finish());
        Assert.Equal(ClientStatus.Fail, slot.ClientViewModel.ClientStatus);
        // 20 - 3 = 17 answers are saved as correct.
        Assert.Equal(17, app.SavedAnswers(student).Count(a => a.Correct));

        // the next student has almost no time left: the PC is told the time is up and ends its ticket unanswered
        var (_, late, latePc, lateStudent) = await StartExam("Опоздалов");
        // Cutting the slot's remaining time to one second makes it run out without any answer from
        // the PC.
        late.TestingTimeout = TimeSpan.FromSeconds(1);
        // The time-out fires asynchronously, so the test polls until the slot reports it has
        // saved.
        await ExamFixture.Until(() => late.IsSaved);
        Assert.Equal(ClientTestingStatus.Fail, latePc.Status);
        // The PC must have been sent a remaining time of zero.
        Assert.Contains(TimeSpan.Zero, latePc.Timeouts);
        Assert.Equal(ClientStatus.Fail, late.ClientViewModel.ClientStatus);
        // Nothing was answered, so all 20 questions are saved as wrong.
        Assert.Equal(20, app.SavedAnswers(lateStudent).Count(a => !a.Correct));
    }

    [Fact]
    public async Task AnInspectorsFinishedPcsAreSavedToTheArchive()
    {
        // Logging in as an inspector makes finished PCs go to the archive. The finally block
        // restores the instructor login for the other tests in the shared fixture.
        app.LogIn("inspector", UserTypesEnum.Inspector);
        try
        {
            var (_, failedSlot, failedPc, failed) = await StartExam("Архивов");
            failedPc.Answer(wrongCount: 3);
            // Setting 15 of the 20 minutes as remaining before finishing gives an elapsed time of
            // 5 minutes, which the archive entry must show.
            failedSlot.TestingTimeout = TimeSpan.FromMinutes(15); // 5 of the 20 minutes spent
            Assert.Equal(ClientTestingStatus.Fail, failedPc.Finish());
            var (_, passedSlot, passedPc, passed) = await StartExam("Сдавалов");
            passedPc.Answer(wrongCount: 0);
            Assert.Equal(ClientTestingStatus.Success, passedPc.Finish());
            Assert.True(failedSlot.IsSaved && passedSlot.IsSaved);

            // what the inspector's archive page lists
            var entries = app.Locator.ResolveType<IExamService>().GetNotEmptyExams().SelectMany(e => e.ArchiveEntries).ToList();
            // Single requires exactly one archive entry for the failed student, with a false
            // result and 5 minutes elapsed.
            Assert.Equal(("Архивов Иван Иванович", false, TimeSpan.FromMinutes(5)), entries.Where(e => e.StudentId == failed).Select(e => (e.Student.Name, e.ExamResult, e.ElapsedTime)).Single());
            Assert.Equal(("Сдавалов Иван Иванович", true), entries.Where(e => e.StudentId == passed).Select(e => (e.Student.Name, e.ExamResult)).Single());
            Assert.True(app.Locator.ResolveType<IExamService>().HasExamArchive(passed)); // examined: no longer edited
        }
        finally
        {
            app.LogIn("teacher", UserTypesEnum.Instructor);
        }
    }

    [Fact]
    public async Task AMyTestsSessionGivesThePcTheTestSavedInMyTestsWhileThePcWaited()
    {
        // The page is created first so its TestControlViewModel can be passed to StartSession. The
        // same page's editor then makes the test this session hands out.
        var page = app.Create<InstructorPageViewModel>();
        var session = app.StartSession(settings =>
        {
            settings.SelectedTestingType = settings.TestingTypes.Single(t => t.Type == ETestTypes.CustomTest);
            settings.TestTimeout = 20;
            settings.AcceptedErrors = 2;
        }, page.TestControlViewModel);
        // The PC is connected before the test exists, so the PC must receive a test that was saved
        // while it waited.
        var (slot, pc) = ExamFixture.Connect(session);

        // meanwhile the instructor makes a test of two questions of the theme in My tests and saves it
        var (list, editor) = (page.TestListViewModel, page.TestEditorViewModel);
        list.CreateTestCommand.Execute();
        var provider = (DefaultUserTicketProviderViewModel)editor.EditorUserTicketViewModel;
        // Assert.Single requires the provider to offer exactly one topic.
        provider.SelectedTopic = Assert.Single(provider.Topics);
        // Questions at index 0 and 2 are chosen. Their texts come back later on the PC as the
        // first and third question of the topic.
        editor.SelectedQuestionsToAdd = [editor.QuestionList[0], editor.QuestionList[2]];
        editor.AddQuestionsToTestCommand.Execute();
        provider.Name = "Мой тест";
        // The message count is taken before saving; an equal count afterwards means saving showed
        // no message.
        var messages = app.Messages.Count;
        editor.SaveTestCommand.Execute();
        Assert.Equal(messages, app.Messages.Count);
        Assert.Equal("Мой тест", Assert.Single(list.TicketsCollection).Name);

        var student = app.AddStudent("Самостоятельный");
        await app.StartPc(session, slot, pc, student);
        // The PC gets exactly the two saved questions, in the order they were added.
        Assert.Equal(["Вопрос 1. 1", "Вопрос 1. 3"], pc.Ticket.Questions.Select(q => q.QuestionText));
        pc.Answer(wrongCount: 0);
        Assert.Equal(ClientTestingStatus.Success, pc.Finish());
        Assert.True(slot.IsSaved);
        Assert.Equal([(false, true), (false, true)], app.SavedAnswers(student));
    }

    [Fact]
    public async Task StoppingAPcAndSwitchingItOffAndEndingTheSessionWhileAStudentIsActive()
    {
        var (session, slot, pc, student) = await StartExam("Стопов");

        // the session cannot end while the student is at work
        session.EndSessionCommand.Execute();
        // Ending is refused with LessonIsActiveStudent, and the session stays started.
        Assert.Equal(MessageText.LessonIsActiveStudent, app.LastMessage());
        Assert.True(session.IsStarted);

        // the instructor stops the PC: nothing is saved, the PC is told to stop and the slot is free again
        app.Answer = true;
        await slot.StopCommand.ExecuteAsync();
        Assert.Equal(MessageText.LessonStopLesson, app.LastMessage());
        // The PC is both asked to stop and told its session finished.
        Assert.True(pc.StopRequested && pc.SessionFinished);
        Assert.Equal(ClientStatus.Ready, slot.ClientViewModel.ClientStatus);
        Assert.True(slot.IsEnabled);
        // A stopped PC leaves no saved answers for the student.
        Assert.Empty(app.SavedAnswers(student));

        // the PC is switched off: it is told so, dropped and refused for a while
        slot.TurnoffClientPCCommand.Execute();
        Assert.True(pc.ShutdownPCRequested);
        // After the turn-off, the client manager no longer holds the PC's number, and a new
        // registration from it is refused.
        Assert.Null(NetExamClientManager.GetClient(pc.Number));
        Assert.False(pc.Register());

        session.EndSessionCommand.Execute();
        // With no active student left, ending asks LessonStopQuestion. Answer is still true, so
        // the session ends and its test list is cleared.
        Assert.Equal(MessageText.LessonStopQuestion, app.LastMessage());
        Assert.False(session.IsStarted);
        Assert.Empty(session.TestList);
    }
}
