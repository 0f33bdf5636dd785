/*
 * Builds the instructor's own tests through the test list and test editor view models, over
 * official content and a user-test file written to a private temporary directory. UseGims writes a
 * content database with two subsections, a replaced question and a subsection removed from its
 * parent, then switches the fixture to that product; the driving-school test uses its own content
 * instead. Messages counts only messages shown since this instance was built, so each test sees
 * its own refusals and confirmations. Dispose closes whichever official database service is
 * resolved, restores the fixture's services and deletes the directory.
 */
using Catel.IoC;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.Settings;
using Dorleria.NetExam.ViewModels;
using Moq;
using NetExam.DataAccess.DB.Data;
using NetExam.Tests.Catalogizer;
using RalveVex.SharedDTO;
using Xunit;

namespace NetExam.Services.Tests;

/// <summary>
/// The instructor's own tests through the list and editor view models as the instructor page creates them, the
/// container filled as ApplicationBootstrapper fills it for the product, on its content and a user-test file of their own.
/// </summary>
[Collection(nameof(ServicesFixture)), Trait("Category", "NativeSqlite")]
public sealed class MyTestsTests : IDisposable
{
    private readonly ServicesFixture m_app;
    /// <summary>
    /// A unique directory per instance, so the content and user-test files of one test never meet
    /// those of another.
    /// </summary>
    private readonly string m_dir = Path.Combine(Path.GetTempPath(), "netexam-mytests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The fixture is shared by the collection, so the count at construction marks where this
    /// test's messages begin.
    /// </summary>
    private readonly int m_messagesBefore;
    private Group m_mms, m_vp;
    private Guid m_removedSubsection, m_oldQuestionVersion;

    public MyTestsTests(ServicesFixture app)
    {
        m_app = app;
        // Confirmations are answered yes, so the delete-all prompt goes through.
        m_app.Answer = true;
        m_messagesBefore = app.Messages.Count;
    }

    private void UseGims()
    {
        // Content is written first, so the product's services open the new database when the
        // product is switched.
        WriteGimsContent();
        // The mocked settings point the user-test service's FullSettingsDir at the temporary
        // directory.
        m_app.UseProduct(new WeltetorProductConfiguration(), new UserTicketDbService(Mock.Of<IServiceSettings>(s => s.FullSettingsDir == m_dir)));
    }

    private IEnumerable<string> Messages => m_app.Messages.Skip(m_messagesBefore);

    private bool IsCreateTestMode => m_app.Resolve<InstructorPageControlModel>().IsCreateTestMode;

    [Fact]
    public void TestMadeFromThemeQuestionsIsSavedListedAndEdited()
    {
        UseGims();
        var (list, editor) = OpenPage();
        // With no saved tests the list shows one placeholder entry.
        Assert.IsType<FakeTestTicketViewModel>(Assert.Single(list.TicketsCollection));
        Assert.Equal(["Тема ММС", "Тема ВП"], list.TopicCollection.Select(t => t.Topic.Name));

        list.CreateTestCommand.Execute();
        Assert.True(IsCreateTestMode);
        AddQuestions(editor, m_mms, 0, 1);
        // Surrounding spaces are trimmed on save, so the test is found again by "Мой тест".
        Provider(editor).Name = " Мой тест ";
        editor.SaveTestCommand.Execute();

        Assert.Empty(Messages);
        Assert.False(IsCreateTestMode);
        var saved = (GimsUserTicket)m_app.Resolve<IUserTicketDbService>().GetTicketByName("Мой тест");
        // The saved test records the StableId of the subsection its questions came from.
        Assert.Equal([m_mms.StableId], saved.SubsectionIdList);
        var ticket = Assert.Single(list.TicketsCollection);
        Assert.Equal("Мой тест", ticket.Name);
        list.SelectedTicket = ticket;
        Assert.Equal(["Вопрос ММС 1", "Вопрос ММС 2"], list.TestListControlModel.QuestionsCollection.Select(q => q.Text));
        Assert.Equal("ММС", ((GimsCaptionTestQuestionsViewModel)list.CaptionTestQuestionsViewModel).Subsections);

        // edited: the first question out, one of another subsection in
        ticket.EditTestCommand.Execute();
        // Edit mode loads the test's name and its two questions back into the editor.
        Assert.Equal(("Мой тест", 2), (editor.TestEditorControlModel.Name, editor.TestEditorControlModel.QuestionsCount));
        editor.RemoveQuestionFromTestCommand.Execute(editor.TestEditorControlModel.QuestionsCollection[0]);
        AddQuestions(editor, m_vp, 2);
        editor.SaveTestCommand.Execute();

        Assert.Empty(Messages);
        saved = (GimsUserTicket)m_app.Resolve<IUserTicketDbService>().GetTicketById(saved.Id);
        // Adding a question of ВП adds that subsection to the list; the ordering puts ВП last.
        Assert.Equal([m_mms.StableId, m_vp.StableId], saved.SubsectionIdList.OrderBy(id => id == m_vp.StableId));
        Assert.Equal("Мой тест", Assert.Single(list.TicketsCollection).Name);
        Assert.Equal(["Вопрос ММС 2", "Вопрос ВП 3"], list.TestListControlModel.QuestionsCollection.Select(q => q.Text));
    }

    [Fact]
    public void TestWithoutQuestionsOrNameOrWithATakenNameIsRefused()
    {
        UseGims();
        var (list, editor) = OpenPage();
        list.CreateTestCommand.Execute();
        Provider(editor).Name = "Мой тест";
        // Refused: no questions yet. The blank name is refused next, then "Мой тест" is saved with
        // one question.
        editor.SaveTestCommand.Execute();
        AddQuestions(editor, m_mms, 0);
        Provider(editor).Name = " ";
        editor.SaveTestCommand.Execute();
        Provider(editor).Name = "Мой тест";
        editor.SaveTestCommand.Execute();

        list.CreateTestCommand.Execute();
        AddQuestions(editor, m_vp, 0);
        Provider(editor).Name = "Мой тест";
        // A second new test with the same name is refused, so the editor stays in create mode.
        editor.SaveTestCommand.Execute();

        Assert.Equal(["В тесте отсутствуют вопросы.", "Введите название теста.", "Тест с таким именем уже существует."], Messages);
        Assert.True(IsCreateTestMode);
        list.SelectedTicket = Assert.Single(list.TicketsCollection);
        // Only the first test was stored, with its one question.
        Assert.Equal(["Вопрос ММС 1"], list.TestListControlModel.QuestionsCollection.Select(q => q.Text));
    }

    [Fact]
    public void OutdatedTestIsShownApartAndDeleted()
    {
        UseGims();
        // a test an earlier version saved on a subsection that a content update took out (its question in the older wording)
        var userTickets = m_app.Resolve<IUserTicketDbService>();
        var old = userTickets.NewUserTicket();
        old.Name = "Старый тест";
        // A subsection Id that the current content no longer contains makes this test outdated.
        old.SubsectionId = m_removedSubsection;
        // The question's Id from before its wording was replaced in the content.
        old.QuestionIdList = [m_oldQuestionVersion];
        userTickets.Save(old);

        var (list, _) = OpenPage();
        // The outdated test is kept out of the main list, which still shows only the placeholder.
        Assert.IsType<FakeTestTicketViewModel>(Assert.Single(list.TicketsCollection));
        var outdated = Assert.Single(list.OutdatedTicketsCollection);
        Assert.False(outdated.CanEdit);
        list.SelectedOutdatedTicket = outdated;
        Assert.Equal("Старый тест", list.TestListControlModel.Name);
        // The question is shown in its older wording, not the replacing text.
        Assert.Equal(["Вопрос ММС 3"], list.TestListControlModel.QuestionsCollection.Select(q => q.Text));

        list.DeleteOutdatedTestsCommand.Execute();
        Assert.Equal(["Вы действительно хотите удалить все архивные тесты?"], Messages);
        Assert.Empty(list.OutdatedTicketsCollection);
        Assert.Null(userTickets.GetTicketById(old.Id));
    }

    [Fact]
    public void DrivingSchoolTestIsMadeFromAThemesQuestionsOnTheInstructorPageEditedAndDeleted()
    {
        m_app.UseDrivingSchool(m_dir);
        m_app.LogIn(m_app.AddUser("teacher-mytests", UserTypesEnum.Instructor));
        var page = m_app.Create<InstructorPageViewModel>();
        var (list, editor) = (page.TestListViewModel, page.TestEditorViewModel);
        Assert.Equal(["Тема 1"], list.TopicCollection.Select(t => t.Topic.Name));

        list.CreateTestCommand.Execute();
        // This product uses a different provider view model, picking a topic only.
        var provider = (DefaultUserTicketProviderViewModel)editor.EditorUserTicketViewModel;
        provider.SelectedTopic = Assert.Single(provider.Topics);
        // Picks places 0 and 2 of the theme, giving «Вопрос 1» and «Вопрос 3».
        editor.SelectedQuestionsToAdd = [editor.QuestionList[0], editor.QuestionList[2]];
        editor.AddQuestionsToTestCommand.Execute();
        provider.Name = "Мой тест";
        editor.SaveTestCommand.Execute();
        Assert.Empty(Messages);
        list.SelectedTicket = Assert.Single(list.TicketsCollection);
        Assert.Equal(["Вопрос 1", "Вопрос 3"], list.TestListControlModel.QuestionsCollection.Select(q => q.Text));

        list.SelectedTicket.EditTestCommand.Execute();
        // Editing restores both the name and the topic the test was made from.
        Assert.Equal(("Мой тест", "Тема 1"), (provider.Name, provider.SelectedTopic.Name));
        editor.RemoveQuestionFromTestCommand.Execute(editor.TestEditorControlModel.QuestionsCollection[0]);
        editor.SaveTestCommand.Execute();
        list.SelectedTicket = Assert.Single(list.TicketsCollection);
        Assert.Equal(["Вопрос 3"], list.TestListControlModel.QuestionsCollection.Select(q => q.Text));

        list.SelectedTicket.RemoveTestCommand.Execute();
        // Removing the only test brings back the placeholder.
        Assert.IsType<FakeTestTicketViewModel>(Assert.Single(list.TicketsCollection));
        Assert.Null(m_app.Resolve<IUserTicketDbService>().GetTicketByName("Мой тест"));
    }

    private (TestListViewModel, TestEditorViewModel) OpenPage() => (m_app.Create<TestListViewModel>(), m_app.Create<TestEditorViewModel>());

    private static GimsUserTicketProviderViewModel Provider(TestEditorViewModel editor) => (GimsUserTicketProviderViewModel)editor.EditorUserTicketViewModel;

    /// <summary>Picks the subsection and its theme in the editor, then adds the theme's questions at the given places.</summary>
    private static void AddQuestions(TestEditorViewModel editor, Group subsection, params int[] places)
    {
        var provider = Provider(editor);
        // A subsection found among ShipTypes is chosen as a ship type, any other as a region;
        // IsShipType is set first, so the provider works on that list.
        provider.IsShipType = provider.ShipTypes.Any(s => s.StableId == subsection.StableId);
        if (provider.IsShipType)
            provider.SelectedShipType = provider.ShipTypes.Single(s => s.StableId == subsection.StableId);
        else
            provider.SelectedShipRegion = provider.ShipRegions.Single(s => s.StableId == subsection.StableId);
        // The subsection holds a single theme, selected so its questions fill QuestionList.
        provider.SelectedTopic = Assert.Single(provider.Topics);
        // Places index QuestionList of the chosen theme, in its order.
        editor.SelectedQuestionsToAdd = places.Select(i => editor.QuestionList[i]).ToList();
        editor.AddQuestionsToTestCommand.Execute();
    }

    /// <summary>Root → «Тип судна» (ММС; its earlier version also held СОК, now taken out) and «Район плавания» (ВП) → pack → theme of 3.</summary>
    private void WriteGimsContent()
    {
        Directory.CreateDirectory(m_dir);
        // A static directory the official database service reads its file from; Dispose closes
        // that service when the test ends.
        WeltetorDbService.FullDatabaseDir = m_dir;
        using var file = new ContentFile(DefaultConfiguration.GetOfficialBaseConnectionString(Path.Combine(m_dir, WeltetorDbService.DEFAULT_WELTETOR_DB_NAME)));
        Group Subsection(string name, List<RalveVex.SharedDTO.Question> questions)
        {
            var pack = file.Group("Пакет " + name);
            // Each subsection is a group over a pack, which holds one leaf theme with the
            // questions.
            pack.ChildLeafGroups.Add(file.Leaf("Тема " + name, questions).StableId);
            file.Update(pack);
            return file.Group(name, pack.StableId);
        }

        var mmsQuestions = file.Questions("Вопрос ММС", 3);
        m_mms = Subsection("ММС", mmsQuestions);
        m_vp = Subsection("ВП", file.Questions("Вопрос ВП", 3));
        // Replaces the third ММС question with a new wording while its first Id stays as the old
        // version.
        file.Replace(mmsQuestions[2], "Вопрос ММС 3, новая редакция");
        (m_removedSubsection, m_oldQuestionVersion) = (Guid.NewGuid(), mmsQuestions[2].Id);
        var shipTypes = file.Group("Тип судна", m_mms.StableId, m_removedSubsection);
        // A same-named group listing only ММС is added with the old group's StableId, and its Id
        // is recorded as ReplacedById of the old one, which still lists the removed subsection.
        shipTypes.ReplacedById = file.Add(new Group { Name = "Тип судна", Description = "", ChildGroups = [m_mms.StableId], ChildLeafGroups = [] }, shipTypes.StableId).Id;
        file.Update(shipTypes);
        file.Group("Экзамен. ГИМС.", shipTypes.StableId, file.Group("Район плавания", m_vp.StableId).StableId);
    }

    public void Dispose()
    {
        (m_app.Resolve<IOfficialDbService>() as WeltetorDbService)?.Close();
        (m_app.Resolve<IOfficialDbService>() as OfficialDbService)?.Close();
        // Restores the fixture's own services for later tests of the collection.
        m_app.UseFixtureServices();
        // A failed delete of the temporary directory is ignored so it cannot fail the test.
        try { Directory.Delete(m_dir, true); } catch (IOException) { }
    }
}
