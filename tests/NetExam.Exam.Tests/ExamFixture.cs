using AutoMapper;
using Catel.IoC;
using Catel.MVVM;
using Catel.Services;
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
/// The driving-school program as the bootstrapper builds it (the Default product's registrations) on a new install: a
/// temporary folder holding a content file of 20-question tickets and the shipped content.sqlite3, which the start's DB
/// check and update make the user database; with an instructor logged in and a group of students.
/// The message window records its messages and answers Answer; the dialog service plays the distribution window.
/// </summary>
public sealed class ExamFixture : IDisposable
{
    private readonly ContentFolder m_folder = new();
    public List<string> Messages { get; } = new();
    public bool Answer { get; set; } = true;
    public IServiceLocator Locator { get; } = ServiceLocator.Default;
    public GroupModel Group { get; }
    public int StudentCategory { get; }

    public ExamFixture()
    {
        using (var file = m_folder.Open(OfficialDbService.DEFAULT_OFFICIAL_DB_NAME))
            WriteTickets(file);
        m_folder.SetVersion(OfficialDbService.DEFAULT_OFFICIAL_DB_NAME, 3);
        File.Copy(Path.Combine(AppContext.BaseDirectory, "content.sqlite3"), m_folder.PathOf("content.sqlite3"));

        var msg = new Mock<IMsgWindowService>();
        msg.Setup(m => m.Show(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<MsgWindowType>()))
            .Callback<string, string, MsgWindowType>((text, _, _) => Messages.Add(text)).Returns(() => Answer);
        var localization = new Mock<ILocalizationService>();
        localization.Setup(l => l.GetValueOrDefault(It.IsAny<string>(), It.IsAny<string>())).Returns<string, string>((_, text) => text);
        var visualizer = new Mock<IUIVisualizerService>();
        visualizer.Setup(v => v.ShowDialog(It.IsAny<IViewModel>(), It.IsAny<EventHandler<UICompletedEventArgs>>()))
            .Returns<IViewModel, EventHandler<UICompletedEventArgs>>((vm, _) => Select(vm as StudentDistributionViewModel));

        Locator.RegisterInstance<IProductConfiguration>(new DefaultConfiguration());
        Locator.RegisterInstance<IServiceSettings>(m_folder.Settings);
        Locator.RegisterInstance(msg.Object);
        Locator.RegisterInstance(localization.Object);
        Locator.RegisterInstance(visualizer.Object);
        Locator.RegisterInstance(Mock.Of<IProgressFormService>());
        Locator.RegisterInstance(Mock.Of<IPreviewQuestionService>());
        Locator.RegisterType<IOfficialDbService, OfficialDbService>();
        Locator.RegisterType<TestSettingsBaseViewModel, DefaultTestSettingsViewModel>();
        Locator.RegisterType<ITestGeneratorFactory, DefaultTestGeneratorFactory>();
        Locator.RegisterType<ITicketDetailsService, DefaultTicketDetailsService>();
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
        Locator.RegisterType<IDBUpdateService, DBUpdateService>();
        Locator.RegisterType<IDatabaseCheckService, DatabaseCheckService>();
        Locator.RegisterType<DbQuestionService>();
        Locator.RegisterType<GroupModel>();
        Locator.RegisterType<GroupControlModel>();
        Locator.RegisterType<StudentModel>();
        Locator.RegisterType<TestModel>();
        Locator.RegisterType<StudentControlModel>();
        Locator.RegisterType<TestControlModel>();

        var userDb = Locator.ResolveType<IUserDbService>();
        Locator.ResolveType<IServiceSettings>().Initialization(Locator.ResolveType<IOfficialDbService>().DBName, userDb.DBName);
        Mapper.Initialize(cfg =>
        {
            cfg.CreateMap<DefaultTestSettingsViewModel, DefaultClientTestSettingsViewModel>();
            cfg.CreateMap<Group, GroupModel>().ReverseMap();
            cfg.CreateMap<Student, StudentModel>().ReverseMap();
        });
        // BeforeShell: the DB check makes the shipped file the user database, the update adds its tables
        var databaseCheckService = Locator.ResolveType<IDatabaseCheckService>();
        databaseCheckService.InvalidateDbFile();
        Assert.True(databaseCheckService.CheckDbFileExistence());
        Locator.ResolveType<IDBUpdateService>().Update(DefaultConfiguration.GetConnectionString(Locator.ResolveType<IServiceSettings>().DBPath));
        userDb.Connect();
        StudentCategory = Locator.ResolveType<IStudentCategoryService>().GetStudentCategories().Single(c => c.Value == "B").Key;
        // The licence (HASP) gives the number of PCs; the tests start behind its check, as for ten PCs.
        NetExamClientManager.Initialize(10, EServerVersion.Default);

        LogIn("teacher", UserTypesEnum.Instructor);

        var groups = Locator.ResolveType<GroupControlModel>();
        Group = groups.NewGroup();
        Group.Name = "Группа Б-1"; Group.FromDate = DateTime.Today.AddMonths(-1); Group.ToDate = DateTime.Today.AddMonths(1);
        groups.AddGroup(Group);
        groups.SelectedGroup = Group;
    }

    /// <summary>The GIBDD tree with two official tickets of 20 questions («Билет № 01», «Билет № 02») and one theme («Темы») holding them all.</summary>
    private static void WriteTickets(ContentFile file)
    {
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
        file.Group(GibddReadOnlyCatalogizerFactory.DefaultRootGroupName, file.Group("Категории", pack.StableId).StableId, themes.StableId);
    }

    /// <summary>Logs the user in as the login window does, adding it the first time.</summary>
    public void LogIn(string nick, UserTypesEnum type)
    {
        var instructors = Locator.ResolveType<IInstructorService>();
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
        var students = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<StudentControlModel>(Group.Id);
        var student = students.NewStudent(Group.Id);
        student.LastName = lastName; student.FirstName = "Иван"; student.MidName = "Иванович";
        student.Birthday = new DateTime(2000, 1, 1); student.DocSerial = "4510"; student.DocNumber = "123456"; student.CategoryType = StudentCategory;
        students.AddStudent(student);
        return student.Id;
    }

    public T Create<T>(params object[] parameters) => TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<T>(parameters);

    /// <summary>
    /// A classroom PC (the client stand-in) calling the exam service object in this process through its contract: Mono's
    /// WCF leaves an ambient transaction on the threads of its calls, which EF6 on SQLite cannot enlist in.
    /// </summary>
    public static ClientPC Pc(string number) => new(number, "PC-" + number, callback => new NetExamService.NetExamService(() => callback));

    /// <summary>What is saved of a student's answers: (bonus, correct) pairs.</summary>
    public List<(bool Bonus, bool Correct)> SavedAnswers(Guid studentId)
    {
        using var context = new NetExamDbContext(DefaultConfiguration.GetConnectionString(Locator.ResolveType<IServiceSettings>().DBPath));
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
        return closed;
    }

    public void Dispose()
    {
        Database.DbEntity?.Dispose();
        m_folder.Dispose();
    }
}

[CollectionDefinition(nameof(ExamFixture))]
public class ExamCollection : ICollectionFixture<ExamFixture> { }
