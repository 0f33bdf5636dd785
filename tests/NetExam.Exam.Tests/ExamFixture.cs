using AutoMapper;
using Catel.IoC;
using Catel.MVVM;
using Catel.Services;
using Dorleria.NetExam;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.Settings;
using Dorleria.NetExam.TestGenerator;
using Dorleria.NetExam.ViewModels;
using Dorleria.Toolkit.Localization;
using Moq;
using NetExamClient;
using NetExamService;
using SharedNetExam;
using SharedNetExam.WCF;
using NetExam.Content.Tests;
using NetExam.Tests.Catalogizer;
using Dorleria.Utilities.Catalogizer.LiteDB.GibddLikeProducts.Factories;
using Xunit;

namespace NetExam.Exam.Tests;

/// <summary>
/// The program as the bootstrapper builds it for a product (UseProduct: its RegisterProductConfiguration, ConfigureContainer
/// and InitAutoMapper) on a new install: a temporary server folder holding the content of both products (GIBDD tickets of 20
/// questions; GIMS ship types and regions) and the shipped content.sqlite3, which the start's DB check and update make the
/// user database; with an instructor logged in and a group of students selected.
/// The message window records its messages and answers Answer; the dialog service plays the distribution window and hands
/// other dialogs to Dialog.
/// </summary>
public sealed class ExamFixture : IDisposable
{
    /// <summary>
    /// The temporary server folder; it is deleted in Dispose after the content files are closed.
    /// </summary>
    private readonly ContentFolder m_folder = new();
    public List<string> Messages { get; } = new();
    /// <summary>
    /// Returned for every message shown; a test sets it before an action that asks a question.
    /// </summary>
    public bool Answer { get; set; } = true;
    /// <summary>
    /// Other dialogs count as closed without a result unless a test sets this.
    /// </summary>
    public Func<IViewModel, bool?> Dialog { get; set; } = _ => null;
    /// <summary>
    /// ServiceLocator.Default is process-wide, so these registrations hold for every test sharing
    /// this fixture.
    /// </summary>
    public IServiceLocator Locator { get; } = ServiceLocator.Default;
    public GroupModel Group { get; private set; }
    public int StudentCategory { get; }
    public string Dir => m_folder.Dir;

    public ExamFixture()
    {
        using (var file = m_folder.Open(OfficialDbService.DEFAULT_OFFICIAL_DB_NAME))
            WriteTickets(file);
        // The tickets file is closed before its version is set.
        m_folder.SetVersion(OfficialDbService.DEFAULT_OFFICIAL_DB_NAME, 3);
        // The GIMS service finds its file through this static folder; it must point at the test
        // folder before the service opens it.
        WeltetorDbService.FullDatabaseDir = m_folder.Dir;
        using (var file = m_folder.Open(WeltetorDbService.DEFAULT_WELTETOR_DB_NAME))
            WriteGims(file);
        File.Copy(Path.Combine(AppContext.BaseDirectory, "content.sqlite3"), m_folder.PathOf("content.sqlite3"));

        var msg = new Mock<IMsgWindowService>();
        msg.Setup(m => m.Show(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<MsgWindowType>()))
            .Callback<string, string, MsgWindowType>((text, _, _) => Messages.Add(text)).Returns(() => Answer);
        var localization = new Mock<ILocalizationService>();
        // The default text is returned unchanged, so the recorded messages can be compared with
        // MessageText values.
        localization.Setup(l => l.GetValueOrDefault(It.IsAny<string>(), It.IsAny<string>())).Returns<string, string>((_, text) => text);
        var visualizer = new Mock<IUIVisualizerService>();
        visualizer.Setup(v => v.ShowDialog(It.IsAny<IViewModel>(), It.IsAny<EventHandler<UICompletedEventArgs>>()))
            .Returns<IViewModel, EventHandler<UICompletedEventArgs>>((vm, _) => vm is StudentDistributionViewModel distribution ? Select(distribution) : Dialog(vm));

        Locator.RegisterInstance(msg.Object);
        Locator.RegisterInstance(localization.Object);
        Locator.RegisterInstance(visualizer.Object);
        Locator.RegisterInstance(Mock.Of<IProgressFormService>());
        Locator.RegisterInstance(Mock.Of<IPreviewQuestionService>());
        // Registered before UseProduct, which calls Initialization on these settings.
        Locator.RegisterInstance<IServiceSettings>(m_folder.Settings);
        // Registered outside UseProduct, so a product switch leaves the user tests service as it
        // is.
        Locator.RegisterType<IUserTicketDbService, UserTicketDbService>();
        UseProduct(new DefaultConfiguration());

        // BeforeShell: the DB check makes the shipped file the user database, the update adds its tables
        var databaseCheckService = Locator.ResolveType<IDatabaseCheckService>();
        // Order matters: the check makes the file, the update adds the tables, and only then is
        // the user database connected.
        databaseCheckService.InvalidateDbFile();
        Assert.True(databaseCheckService.CheckDbFileExistence());
        Locator.ResolveType<IDBUpdateService>().Update(DefaultConfiguration.GetConnectionString(Locator.ResolveType<IServiceSettings>().DBPath));
        Locator.ResolveType<IUserDbService>().Connect();
        // The key of category "B" in the lookup data, given to every student AddStudent creates.
        StudentCategory = Locator.ResolveType<IStudentCategoryService>().GetStudentCategories().Single(c => c.Value == "B").Key;
        // The licence (HASP) gives the number of PCs; the tests start behind its check, as for ten PCs.
        NetExamClientManager.Initialize(10, EServerVersion.Default);

        LogIn("teacher", UserTypesEnum.Instructor);

        var groups = Locator.ResolveType<GroupControlModel>();
        // AddStudent puts students in this group by its Id, so it must be added and selected
        // before any test runs.
        Group = groups.NewGroup();
        Group.Name = "Группа Б-1"; Group.FromDate = DateTime.Today.AddMonths(-1); Group.ToDate = DateTime.Today.AddMonths(1);
        groups.AddGroup(Group);
        groups.SelectedGroup = Group;
    }

    /// <summary>
    /// The product's configuration and content service (RegisterProductConfiguration), the product's branch and the shared
    /// registrations of ConfigureContainer, the maps of InitAutoMapper; the server folder as settings. A switch from another
    /// product closes its content, connects the user database again and keeps the logged-in user and the selected group
    /// (the user tests stay open: one file for both products).
    /// </summary>
    public void UseProduct(IProductConfiguration product)
    {
        // Group is set only at the end of the constructor, so the first call, made from the
        // constructor, keeps no user and closes nothing.
        var user = Group == null ? null : Locator.ResolveType<IInstructorService>().GetCurrentUser();
        if (Group != null)
            CloseContent();
        Locator.RegisterInstance(product);
        if (product is DefaultConfiguration)
        {
            Locator.RegisterType<IOfficialDbService, OfficialDbService>();
            Locator.RegisterType<TestSettingsBaseViewModel, DefaultTestSettingsViewModel>();
            Locator.RegisterType<ITestGeneratorFactory, DefaultTestGeneratorFactory>();
            Locator.RegisterType<ITicketDetailsService, DefaultTicketDetailsService>();
            Locator.RegisterType<EditorLeafGroupProviderViewModelBase, DefaultLeafGroupProviderViewModel>();
            Locator.RegisterType<CaptionTestQuestionsViewModelBase, DefaultCaptionTestQuestionsViewModel>();
            Locator.RegisterType<CaptionEditorQuestionsViewModelBase, DefaultCaptionEditorQuestionsViewModel>();
            Locator.RegisterType<EditorUserTicketProviderViewModelBase, DefaultUserTicketProviderViewModel>();
            // A factory, so the catalogizer resolves its services when it is itself resolved.
            Locator.RegisterType<IGimsCatalogizer>(_ => new GimsCatalogizer(Locator.ResolveType<DbQuestionService>(),
                Locator.ResolveType<DbCatalogizerService>(), "Теоретический экзамен в ГИБДД. Сетевая версия."));
        }
        else
        {
            Locator.RegisterType<IOfficialDbService, GimsDbService>();
            Locator.RegisterType<ITestGeneratorFactory, GimsTestGeneratorFactory>();
            Locator.RegisterType<TestSettingsBaseViewModel, GimsTestSettingsViewModel>();
            Locator.RegisterType<IGimsCatalogizer, GimsCatalogizer>();
            Locator.RegisterType<EditorLeafGroupProviderViewModelBase, GimsLeafGroupProviderViewModel>();
            Locator.RegisterType<CaptionTestQuestionsViewModelBase, GimsCaptionTestQuestionsViewModel>();
            Locator.RegisterType<CaptionEditorQuestionsViewModelBase, GimsCaptionEditorQuestionsViewModel>();
            Locator.RegisterType<GimsLeafGroupProviderViewModel>();
            Locator.RegisterType<EditorUserTicketProviderViewModelBase, GimsUserTicketProviderViewModel>();
            Locator.RegisterType<ITicketDetailsService, GimsTicketDetailsService>();
        }
        Locator.RegisterType<IUserDbService, UserDbService>();
        Locator.RegisterType<ISchoolService, SchoolService>();
        Locator.RegisterType<IQuestionCategoryService, QuestionCategoryService>();
        Locator.RegisterType<IAnswerService, AnswerService>();
        Locator.RegisterType<ITicketCategoryService, TicketCategoryService>();
        Locator.RegisterType<IQuestionService, QuestionService>();
        Locator.RegisterType<IExamStudentService, ExamStudentService>();
        Locator.RegisterType<ITicketService, TicketService>();
        Locator.RegisterType<IInstructorService, InstructorService>();
        Locator.RegisterType<IExamService, ExamService>();
        Locator.RegisterType<IGroupService, GroupService>();
        Locator.RegisterType<IStudentCategoryService, StudentCategoryService>();
        Locator.RegisterType<IStudentService, StudentService>();
        Locator.RegisterType<IExamStudentGimsService, ExamStudentGimsService>();
        Locator.RegisterType<ITestTypeService, TestTypeService>();
        Locator.RegisterType<IReportExporter, GimsReportExporter>();
        Locator.RegisterType<IDBUpdateService, DBUpdateService>();
        Locator.RegisterType<IDatabaseCheckService, DatabaseCheckService>();
        Locator.RegisterType<DbQuestionService>();
        Locator.RegisterType<DbCatalogizerService>();
        Locator.RegisterType<GroupModel>();
        Locator.RegisterType<GroupControlModel>();
        Locator.RegisterType<StudentModel>();
        Locator.RegisterType<TestModel>();
        Locator.RegisterType<StudentControlModel>();
        Locator.RegisterType<TestControlModel>();
        // A singleton, so every resolve in the process gets the same instance.
        Locator.RegisterType<UserTicketControlModel>(RegistrationType.Singleton);
        Locator.RegisterType<TestListControlModel>();
        Locator.RegisterType<TestEditorControlModel>();
        Locator.RegisterType<InstructorPageControlModel>();
        // This must follow the registrations, since it reads DBName from the official and user
        // database services just registered.
        Locator.ResolveType<IServiceSettings>().Initialization(Locator.ResolveType<IOfficialDbService>().DBName, Locator.ResolveType<IUserDbService>().DBName);

        // The static mapper is cleared so the maps are built anew on every product switch.
        Mapper.Reset();
        Mapper.Initialize(cfg =>
        {
            cfg.CreateMap<GimsTestSettingsViewModel, GimsClientTestSettingsViewModel>();
            cfg.CreateMap<DefaultTestSettingsViewModel, DefaultClientTestSettingsViewModel>();
            cfg.CreateMap<Group, GroupModel>().ReverseMap();
            cfg.CreateMap<Student, StudentModel>().ReverseMap();
            cfg.CreateMap<TestingBlock, GimsBlockContract>()
                .ForMember(m => m.QuestionIdList, opt => opt.MapFrom<QuestionIdResolver>());
            cfg.CreateMap<RalveVex.SharedDTO.Question, QuestionContract>()
                .ForMember(m => m.Answers, opt => opt.MapFrom<AnswersResolver>())
                .ForMember(m => m.QuestionText, opt => opt.MapFrom(mf => mf.Text))
                .ForMember(m => m.ImageId, opt => opt.MapFrom(mf => mf.ImageInfoStableId))
                .ForMember(m => m.ID, opt => opt.MapFrom(mf => mf.StableId));
            cfg.CreateMap<GimsClientTestSettingsViewModel, GimsTestSettings>().ReverseMap();
        });

        // On the first call there is no user or group to restore.
        if (Group == null)
            return;
        Locator.ResolveType<IUserDbService>().Connect();
        // The user read before the switch logs in again on the new connection; user is not null
        // here because Group is set.
        Assert.True(Locator.ResolveType<IInstructorService>().InvalidateUser(user.Nick, user.Password, (UserTypesEnum)user.UserType));
        var groups = Locator.ResolveType<GroupControlModel>();
        // GroupControlModel is not a singleton, so the group is looked up again by Id in the new
        // instance and Group is replaced with that object.
        groups.SelectedGroup = groups.GroupCollection.Single(g => g.Id == Group.Id);
        Group = groups.SelectedGroup;
    }

    /// <summary>The GIBDD tree with two official tickets of 20 questions («Билет № 01», «Билет № 02») and one theme («Темы») holding them all.</summary>
    private static void WriteTickets(ContentFile file)
    {
        // Two lists of 20 questions; each ticket holds one list and the single theme holds all 40.
        var first = file.Questions("Вопрос 1.", 20);
        var second = file.Questions("Вопрос 2.", 20);
        var tickets = file.Group("Билеты");
        tickets.ChildLeafGroups.Add(file.Leaf("Билет № 01", first).StableId);
        tickets.ChildLeafGroups.Add(file.Leaf("Билет № 02", second).StableId);
        file.Update(tickets);
        var themes = file.Group("Темы");
        themes.ChildLeafGroups.Add(file.Leaf("Тема 1", first.Concat(second)).StableId);
        file.Update(themes);
        var pack = file.Group(ContentFile.PackName, tickets.StableId);
        // The root holds «Категории» (with the pack of tickets) and «Темы».
        file.Group(GibddReadOnlyCatalogizerFactory.DefaultRootGroupName, file.Group("Категории", pack.StableId).StableId, themes.StableId);
    }

    /// <summary>The GIMS tree: «Тип судна» → ММС and «Район плавания» → ВВП, each a pack of one theme (16 and 11 questions).</summary>
    private static void WriteGims(ContentFile file)
    {
        Guid Subsection(string name, int questions)
        {
            var pack = file.Group("Пакет " + name);
            pack.ChildLeafGroups.Add(file.Leaf("Тема " + name, file.Questions("Вопрос " + name, questions)).StableId);
            file.Update(pack);
            return file.Group(name, pack.StableId).StableId;
        }

        // The root holds two subsections, one pack and one theme each: 16 and 11 questions.
        file.Group("Экзамен. ГИМС.", file.Group("Тип судна", Subsection("ММС", 16)).StableId, file.Group("Район плавания", Subsection("ВВП", 11)).StableId);
    }

    /// <summary>Logs the user in as the login window does, adding it the first time.</summary>
    public void LogIn(string nick, UserTypesEnum type)
    {
        var instructors = Locator.ResolveType<IInstructorService>();
        // Every user has the password "secret"; when the login fails, the user is created, saved
        // and must then log in.
        if (!instructors.InvalidateUser(nick, "secret", type))
        {
            var user = instructors.CreateInstructor();
            user.Id = Guid.NewGuid();
            user.Nick = nick; user.Password = "secret"; user.UserType = (int)type;
            user.FirstName = "Петров"; user.LastName = "Пётр"; user.MidName = "Петрович";
            instructors.AddInstructor(user);
            instructors.SaveChanges();
            Assert.True(instructors.InvalidateUser(nick, "secret", type));
        }
    }

    public Guid AddStudent(string lastName)
    {
        // The model gets the group id as its constructor parameter, and the rest from the locator.
        var students = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<StudentControlModel>(Group.Id);
        var student = students.NewStudent(Group.Id);
        student.LastName = lastName; student.FirstName = "Иван"; student.MidName = "Иванович";
        student.Birthday = new DateTime(2000, 1, 1); student.DocSerial = "4510"; student.DocNumber = "123456"; student.CategoryType = StudentCategory;
        students.AddStudent(student);
        return student.Id;
    }

    /// <summary>
    /// Constructor parameters not given are resolved from the locator.
    /// </summary>
    public T Create<T>(params object[] parameters) => TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<T>(parameters);

    /// <summary>
    /// A classroom PC (the client stand-in) calling the exam service object in this process through its contract: Mono's
    /// WCF leaves an ambient transaction on the threads of its calls, which EF6 on SQLite cannot enlist in.
    /// </summary>
    public static ClientPC Pc(string number) => new(number, "PC-" + number, callback => new NetExamService.NetExamService(() => callback));

    /// <summary>
    /// Each Connect takes the next number, so PCs of different tests never share a name or a slot.
    /// </summary>
    private static int s_pcNumber;

    /// <summary>The instructor chooses the settings and starts the session (a new one unless given).</summary>
    public TestControlViewModel StartSession(Action<TestSettingsBaseViewModel> choose, TestControlViewModel session = null)
    {
        // PCs left from earlier sessions are unregistered so that their slots do not appear in the
        // new session.
        NetExamClientManager.Clients.ToList().ForEach(pc => pc.Unregister()); // the PCs of the sessions before leave
        session ??= Create<TestControlViewModel>();
        choose(session.TestSettingsViewModel);
        session.TestSettingsViewModel.StartTestCommand.Execute();
        Assert.True(session.IsStarted);
        return session;
    }

    /// <summary>A new PC connects: its slot is ready.</summary>
    public static (TestViewModel Slot, ClientPC Pc) Connect(TestControlViewModel session)
    {
        // Pre-increment: the first PC is "1".
        var pc = Pc((++s_pcNumber).ToString());
        Assert.True(pc.Register());
        // A slot is named after the number of its PC.
        var slot = Assert.Single(session.TestList, t => t.Name == pc.Number);
        Assert.Equal(ClientStatus.Ready, slot.ClientViewModel.ClientStatus);
        return (slot, pc);
    }

    /// <summary>The distribution window places the student on the PC, the instructor starts it, the student confirms and takes the ticket.</summary>
    public async Task StartPc(TestControlViewModel session, TestViewModel slot, ClientPC pc, Guid student)
    {
        ToDistribute.Clear();
        ToDistribute.Add(student);
        session.StudentDistributionCommand.Execute();
        // The student reaches the slot only after a delay, so the slot is polled for it.
        await Until(() => slot.StudentViewModel != null);
        Assert.Equal(student, slot.StudentViewModel.Student.Id);

        await slot.StartCommand.ExecuteAsync();
        Assert.Equal(student, pc.Student.StudentId);
        pc.Confirm();
        Assert.Equal(ClientStatus.ViewInfo, slot.ClientViewModel.ClientStatus);
        pc.StartTicket();
        Assert.Equal(ClientStatus.ProcessingTicket, slot.ClientViewModel.ClientStatus);
    }

    public static async Task Until(Func<bool> condition)
    {
        // At most 600 × 50 ms = 30 s; the final assert fails the test if the condition never
        // holds.
        for (var i = 0; i < 600 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }

    /// <summary>What is saved of a student's answers: (bonus, correct) pairs.</summary>
    public List<(bool Bonus, bool Correct)> SavedAnswers(Guid studentId)
    {
        // A new context on each call, so it reads what has been saved so far; it is disposed on
        // return.
        using var context = new NetExamDbContext(DefaultConfiguration.GetConnectionString(Locator.ResolveType<IServiceSettings>().DBPath));
        // AsEnumerable comes before the tuple projection because EF6 cannot translate a tuple
        // constructor to SQL.
        return context.ExamStudents.Where(e => e.StudentId == studentId).AsEnumerable().Select(e => (e.IsBonus, e.IsCorrect)).ToList();
    }

    public string LastMessage() => Messages.LastOrDefault();

    /// <summary>The students the distribution window is to tick.</summary>
    public HashSet<Guid> ToDistribute { get; } = new();

    private bool? Select(StudentDistributionViewModel distribution)
    {
        foreach (var student in distribution.StudentViewModelList)
            student.IsChecked = ToDistribute.Contains(student.Student.Id);
        var closed = false;
        distribution.ClosedAsync += (_, e) => { closed = e.Result == true; return Task.CompletedTask; };
        distribution.DistributionOkCommand.Execute();
        // closed is read right after Execute, so it is true only if the window closed with a true
        // result during that call.
        return closed;
    }

    private void CloseContent()
    {
        (Locator.ResolveType<IOfficialDbService>() as WeltetorDbService)?.Close();
        (Locator.ResolveType<IOfficialDbService>() as OfficialDbService)?.Close();
    }

    public void Dispose()
    {
        // The content files are closed before the folder holding them is deleted.
        CloseContent();
        Database.DbEntity?.Dispose();
        m_folder.Dispose();
    }
}

/// <summary>
/// Every class in this collection shares one ExamFixture, and xUnit runs those classes one after
/// another.
/// </summary>
[CollectionDefinition(nameof(ExamFixture))]
public class ExamCollection : ICollectionFixture<ExamFixture> { }
