/*
 * Builds one shared environment for the service tests: a new temporary folder, Moq doubles for the
 * window services, the real services registered in Catel's default locator, AutoMapper maps, and a
 * user database copied from content.sqlite3 and connected. Tests get services through Resolve and
 * view models through Create, read what was really written through OnFile, and drive backup, login
 * and user creation through the helpers. UseProduct swaps the content-related registrations for a
 * product and keeps the earlier instances, so UseFixtureServices can put them back; the two calls
 * must come in that order. Because the locator and Mapper are static, every registration made here
 * is seen process-wide.
 */
using AutoMapper;
using Catel.IoC;
using Catel.Services;
using Catel.MVVM;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.Settings;
using Dorleria.NetExam.ViewModels;
using Dorleria.Toolkit.Localization;
using Moq;
using NetExam.Content.Tests;
using NetExam.Tests.Catalogizer;
using NetExamCommonUI.Services;
using Xunit;

namespace NetExam.Services.Tests;

/// <summary>
/// The container as ApplicationBootstrapper fills it for these jobs (the same RegisterType lines), on a user database
/// in a temporary folder (one per process: EF builds the model and the schema once). The windows' parts are test
/// doubles: the message window records its messages and answers Answer; the dialog service plays the login window.
/// </summary>
public sealed class ServicesFixture : IDisposable
{
    /// <summary>
    /// A new folder name for each fixture instance, so two runs never share a database file; the
    /// constructor creates it and Dispose removes it.
    /// </summary>
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "netexam-services-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Filled in call order with the text argument of each Show call; LastMessage reads its end.
    /// </summary>
    public List<string> Messages { get; } = new();
    /// <summary>
    /// Read on each Show call rather than captured at setup, so a test can change the answer
    /// between calls.
    /// </summary>
    public bool Answer { get; set; } = true;
    /// <summary>
    /// Called by the dialog double with the shown view model; the default null stands for a dialog
    /// closed without a result.
    /// </summary>
    public Func<IViewModel, bool?> Dialog { get; set; } = _ => null;
    /// <summary>
    /// Catel's process-wide default locator, so whatever is registered here is what any later
    /// resolution in the process gets.
    /// </summary>
    public IServiceLocator Locator { get; } = ServiceLocator.Default;
    public string BackupFile => Path.Combine(Folder, "data.backup");

    public ServicesFixture()
    {
        Directory.CreateDirectory(Folder);
        var msg = new Mock<IMsgWindowService>();
        msg.Setup(m => m.Show(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<MsgWindowType>()))
            .Callback<string, string, MsgWindowType>((text, _, _) => Messages.Add(text)).Returns(() => Answer);
        var localization = new Mock<ILocalizationService>();
        // Every lookup yields its second argument, the default text, so the recorded messages are
        // the default texts the calling code passes in.
        localization.Setup(l => l.GetValueOrDefault(It.IsAny<string>(), It.IsAny<string>())).Returns<string, string>((_, text) => text);
        var visualizer = new Mock<IUIVisualizerService>();
        // Forwards the view model to Dialog and returns its answer; the completion callback is
        // never called.
        visualizer.Setup(v => v.ShowDialog(It.IsAny<IViewModel>(), It.IsAny<EventHandler<UICompletedEventArgs>>())).Returns<IViewModel, EventHandler<UICompletedEventArgs>>((vm, _) => Dialog(vm));

        Locator.RegisterInstance<IProductConfiguration>(new DefaultConfiguration());
        Locator.RegisterInstance<IServiceSettings>(new TempSettings(Folder));
        Locator.RegisterInstance(msg.Object);
        Locator.RegisterInstance(localization.Object);
        Locator.RegisterInstance(visualizer.Object);
        // Both file dialogs report a chosen file and name the same BackupFile, so a backup writes
        // the file that a later restore reads.
        Locator.RegisterInstance(Mock.Of<ISaveFileService>(f => f.DetermineFile() && f.FileName == BackupFile));
        Locator.RegisterInstance(Mock.Of<IOpenFileService>(f => f.DetermineFile() && f.FileName == BackupFile));
        Locator.RegisterInstance(Mock.Of<IOfficialDbService>(o => o.DBName == "officialDb.db"));
        Locator.RegisterInstance(Mock.Of<IProgressFormService>());
        Locator.RegisterInstance(Mock.Of<IPreviewQuestionService>());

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
        Locator.RegisterType<ITestTypeService, TestTypeService>();
        Locator.RegisterType<ILoginService, LoginService>();
        Locator.RegisterType<IUserTicketDbService, UserTicketDbService>();
        Locator.RegisterType<IBackupService, BackupService>();
        Locator.RegisterType<IRestService, RestService>();
        Locator.RegisterType<IConnectionCheckService, ServerConnectionCheckService>();
        Locator.RegisterType<GroupModel>();
        Locator.RegisterType<GroupControlModel>();
        Locator.RegisterType<StudentModel>();
        Locator.RegisterType<StudentControlModel>();
        Locator.RegisterType<TestControlModel>();

        // Settings are initialized with both database names before DBPath is read for the copy and
        // before Connect opens it.
        var userDb = Locator.ResolveType<IUserDbService>();
        Locator.ResolveType<IServiceSettings>().Initialization(Locator.ResolveType<IOfficialDbService>().DBName, userDb.DBName);
        // AutoMapper's static configuration, set once per fixture; both directions are mapped, so
        // models can be built from entities and written back.
        Mapper.Initialize(cfg =>
        {
            cfg.CreateMap<Group, GroupModel>().ReverseMap();
            cfg.CreateMap<Student, StudentModel>().ReverseMap();
        });
        // the shipped user database with its lookup data, which the start's DB check moves to the settings' DBPath
        File.Copy(Path.Combine(AppContext.BaseDirectory, "content.sqlite3"), Locator.ResolveType<IServiceSettings>().DBPath);
        // Connects to the copied file; File.Copy above does not overwrite, so it throws if a file
        // already stands at DBPath.
        userDb.Connect();
    }

    public T Resolve<T>() => Locator.ResolveType<T>();

    /// <summary>
    /// Set by UseProduct: each overridden service type with the instance the fixture had before,
    /// for UseFixtureServices to register again; null until UseProduct runs.
    /// </summary>
    private List<(Type, object)> m_kept;

    /// <summary>
    /// The product as ApplicationBootstrapper registers it for the instructor page, its own tests and the student report:
    /// the configuration and content service (RegisterProductConfiguration), the product's branch of ConfigureContainer,
    /// the services on that content and the page's models, with the given user tests. UseFixtureServices gives the
    /// other tests the fixture's services back.
    /// </summary>
    public void UseProduct(IProductConfiguration product, IUserTicketDbService userTickets)
    {
        // Resolving each type here fetches or creates the fixture's current instance before the
        // registrations below replace it.
        m_kept = new[] { typeof(IProductConfiguration), typeof(IOfficialDbService), typeof(IUserTicketDbService), typeof(IQuestionService),
            typeof(IAnswerService), typeof(IQuestionCategoryService), typeof(IExamStudentService), typeof(IExamService) }.Select(t => (t, Locator.ResolveType(t))).ToList();
        Locator.RegisterInstance(product);
        Locator.RegisterInstance(userTickets);
        // A DefaultConfiguration gets the driving-school registrations; any other product gets the
        // Gims ones.
        if (product is DefaultConfiguration)
        {
            Locator.RegisterType<IOfficialDbService, OfficialDbService>();
            Locator.RegisterType<TestSettingsBaseViewModel, DefaultTestSettingsViewModel>();
            Locator.RegisterType<EditorLeafGroupProviderViewModelBase, DefaultLeafGroupProviderViewModel>();
            Locator.RegisterType<CaptionTestQuestionsViewModelBase, DefaultCaptionTestQuestionsViewModel>();
            Locator.RegisterType<CaptionEditorQuestionsViewModelBase, DefaultCaptionEditorQuestionsViewModel>();
            Locator.RegisterType<EditorUserTicketProviderViewModelBase, DefaultUserTicketProviderViewModel>();
            // A factory, so the catalogizer is built only when resolved, from DbQuestionService
            // and DbCatalogizerService registered further down, with a fixed title.
            Locator.RegisterType<IGimsCatalogizer>(_ => new GimsCatalogizer(Resolve<DbQuestionService>(), Resolve<DbCatalogizerService>(), "Теоретический экзамен в ГИБДД. Сетевая версия."));
        }
        else
        {
            Locator.RegisterType<IOfficialDbService, GimsDbService>();
            Locator.RegisterType<TestSettingsBaseViewModel, GimsTestSettingsViewModel>();
            Locator.RegisterType<IGimsCatalogizer, GimsCatalogizer>();
            Locator.RegisterType<EditorLeafGroupProviderViewModelBase, GimsLeafGroupProviderViewModel>();
            Locator.RegisterType<CaptionTestQuestionsViewModelBase, GimsCaptionTestQuestionsViewModel>();
            Locator.RegisterType<CaptionEditorQuestionsViewModelBase, GimsCaptionEditorQuestionsViewModel>();
            Locator.RegisterType<EditorUserTicketProviderViewModelBase, GimsUserTicketProviderViewModel>();
        }
        // Registered again after the product's branch, so these content services are resolved anew
        // against the new product and official database service; the earlier instances stay in
        // m_kept.
        Locator.RegisterType<IQuestionCategoryService, QuestionCategoryService>();
        Locator.RegisterType<IAnswerService, AnswerService>();
        Locator.RegisterType<IQuestionService, QuestionService>();
        Locator.RegisterType<IExamStudentService, ExamStudentService>();
        Locator.RegisterType<IExamService, ExamService>();
        Locator.RegisterType<IExamStudentGimsService, ExamStudentGimsService>();
        Locator.RegisterType<IReportExporter, GimsReportExporter>();
        Locator.RegisterType<DbQuestionService>();
        Locator.RegisterType<DbCatalogizerService>();
        Locator.RegisterType<UserTicketControlModel>(RegistrationType.Singleton);
        Locator.RegisterType<TestListControlModel>();
        Locator.RegisterType<TestEditorControlModel>();
        Locator.RegisterType<InstructorPageControlModel>();
    }

    /// <summary>The driving-school product (UseProduct) on the GIBDD content written to the folder, which also holds the user tests.</summary>
    public void UseDrivingSchool(string dir)
    {
        Directory.CreateDirectory(dir);
        // Static directory for the official database service, set before the content is written
        // there and before that service is resolved.
        OfficialDbService.FullDatabaseDir = dir;
        // The Gibdd content goes into the default official database file in dir, and the file is
        // closed when the using ends, before UseProduct opens the product on it.
        using (var file = new ContentFile(DefaultConfiguration.GetOfficialBaseConnectionString(Path.Combine(dir, OfficialDbService.DEFAULT_OFFICIAL_DB_NAME))))
            ContentFolder.WriteGibdd(file);
        // The user tests live in the same dir, reached through a settings mock whose only set
        // value is FullSettingsDir.
        UseProduct(new DefaultConfiguration(), new UserTicketDbService(Mock.Of<IServiceSettings>(s => s.FullSettingsDir == dir)));
    }

    public void UseFixtureServices()
    {
        // Puts back each instance saved by the last UseProduct; called before any UseProduct,
        // m_kept is null and the loop throws.
        foreach (var (type, instance) in m_kept)
            Locator.RegisterInstance(type, instance);
    }

    /// <summary>
    /// Catel's TypeFactory passes the given values to the constructor and resolves its remaining
    /// parameters from the locator, e.g. Create&lt;EditUserViewModel&gt;(user).
    /// </summary>
    public T Create<T>(params object[] parameters) => TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<T>(parameters);

    /// <summary>Works on a fresh context on the same file: what a restart of the program would read (or what an earlier session wrote).</summary>
    public T OnFile<T>(Func<NetExamDbContext, T> read)
    {
        // A separate context on the same file, disposed when read returns, so read must produce
        // its result (Single, Count, Any) rather than hand back a query.
        using var context = new NetExamDbContext(DefaultConfiguration.GetConnectionString(Resolve<IServiceSettings>().DBPath));
        return read(context);
    }

    public string LastMessage() => Messages.LastOrDefault();

    /// <summary>The admin page's backup or restore (AdminPageViewModel) to or from BackupFile, run to its end.</summary>
    public void BackUpOrRestore(bool restore)
    {
        // The handler runs the long operation as soon as the event hands it over and fails the
        // test if the operation reports false.
        var admin = Create<AdminPageViewModel>();
        admin.LongRunningOpEvent += (action, _) => Assert.True(action());
        // Confirms any question the message window asks while the command runs.
        Answer = true;
        (restore ? admin.RestoreCommand : admin.BackupCommand).Execute();
    }

    /// <summary>Logs the given user in, as the login window does.</summary>
    public void LogIn(Instructor user) =>
        Assert.True(Resolve<IInstructorService>().InvalidateUser(user.Nick, user.Password, (UserTypesEnum)user.UserType));

    /// <summary>
    /// Creates and saves an instructor with a new Id, the given nick, type and password ("secret"
    /// by default) and fixed names, so it is already on the file for a later OnFile or login.
    /// </summary>
    public Instructor AddUser(string nick, UserTypesEnum type, string password = "secret")
    {
        var instructors = Resolve<IInstructorService>();
        var user = instructors.CreateInstructor();
        user.Id = Guid.NewGuid();
        user.Nick = nick; user.Password = password; user.UserType = (int)type;
        user.FirstName = "Петров"; user.LastName = "Пётр"; user.MidName = "Петрович";
        instructors.AddInstructor(user);
        instructors.SaveChanges();
        return user;
    }

    public void Dispose()
    {
        // Releases the static database entity, if one exists, before the folder is deleted.
        Database.DbEntity?.Dispose();
        // An IOException, such as one for a file still open, is swallowed and the folder stays
        // behind.
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }

    /// <summary>
    /// Settings whose FullSettingsDir override returns the fixture folder; everything else comes
    /// from ServiceSettings.
    /// </summary>
    private sealed class TempSettings(string dir) : ServiceSettings
    {
        public override string FullSettingsDir => dir;
    }
}

/// <summary>
/// xUnit builds one ServicesFixture for all test classes in this collection, runs them one after
/// another and disposes it after the last test, so Dialog, Answer and the database carry over from
/// test to test.
/// </summary>
[CollectionDefinition(nameof(ServicesFixture))]
public class ServicesCollection : ICollectionFixture<ServicesFixture> { }
