/*
 * Sets up the application's dependency container, views and startup sequence for one of two
 * product variants: a default configuration and an alternative one. RegisterProductConfiguration
 * registers the product configuration, database service, localization provider, splash screen and
 * window title. ConfigureContainer then resolves that configuration and registers the matching
 * services, view models and view mappings. A boot task checks the database, runs an optional
 * automatic backup and database updates, and shows the login dialog. InitializeShell then shows
 * the main window with its view model. The exit points all call Environment.Exit(0): an
 * unsupported database, a missing database file, or a cancelled login.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Catel;
using Catel.IoC;
using Catel.Logging;
using Catel.MVVM;
using Catel.MVVM.Tasks;
using Catel.Services;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Controls;
using Dorleria.NetExam.Controls.Admin;
using Dorleria.NetExam.Controls.Inspector;
using Dorleria.NetExam.Controls.Instructor;
using Dorleria.NetExam.Controls.Instructor.Groups;
using Dorleria.NetExam.Controls.Tests;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.Forms;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Reports;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.Settings;
using Dorleria.NetExam.TestGenerator;
using Dorleria.NetExam.ViewModels;
using Dorleria.Toolkit.Localization;
using Dorleria.Toolkit.WPF.Localization;
using Dorleria.NetExam.DB.Entities;
using RalveVex.SharedDTO;
using NetExamService;
using SharedNetExam;
using SharedNetExam.WCF;
using AutoMapper;
using NetExamCommonUI.Services;
using Application = System.Windows.Application;
using Group = Dorleria.NetExam.DB.Entities.Group;
using LocalizationService = Dorleria.Toolkit.WPF.Localization.LocalizationService;

#pragma warning disable 1573

namespace Dorleria.NetExam 
{
    /// <summary>
    /// Catel bootstrapper whose shell is MainWindow. Any registration or check that fails is logged
    /// through NLog. Some of these failures end the process instead of being thrown.
    /// </summary>
    public class ApplicationBootstrapper : BootstrapperBase<MainWindow> 
    {
        /// <summary>
        /// One NLog logger, shared by every instance of this bootstrapper, for all of its
        /// diagnostics.
        /// </summary>
        private static readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Always ServiceLocator.Default, whatever locator is passed to the constructor. The
        /// constructor argument only goes to the base class, so every registration here lands in
        /// the default locator.
        /// </summary>
        private readonly IServiceLocator _serviceLocator = ServiceLocator.Default;

        public ApplicationBootstrapper(IServiceLocator serviceLocator = null) : base(serviceLocator)
        {
        }

        /// <summary>
        /// Must run before ConfigureContainer. That method resolves IProductConfiguration and
        /// IOfficialDbService, and only this method registers them.
        /// </summary>
        public void RegisterProductConfiguration()
        {
            try
            {
                // The factory decides which configuration object is returned. Every later branch
                // tests only whether that object is a DefaultConfiguration.
                var productConfiguration = ConfigurationFactory.GetConfigurationByFeature();
                // The configuration is registered as an instance, so every later resolve of
                // IProductConfiguration returns this same object.
                _serviceLocator.RegisterInstance(productConfiguration);
                _serviceLocator.RegisterType<ILocalizationService, LocalizationService>();
                Logger.Info($"MaxConnections {productConfiguration.MaxConnections}");
        
                Logger.Info($"IsUserTypeSelectable {productConfiguration.IsUserTypeSelectable}");
                
                // Resolves the instance registered just above, so this test is the same as testing
                // productConfiguration directly. Any configuration that is not a
                // DefaultConfiguration takes the else branch.
                if (_serviceLocator.ResolveType<IProductConfiguration>() is DefaultConfiguration)
                {
                    _serviceLocator.RegisterType<IOfficialDbService, OfficialDbService>();
                    
                    // Language is registered by type here, so the locator builds it. The else
                    // branch instead builds it with an explicit list of language files.
                    _serviceLocator.RegisterType<ILocalizationProvider, Language>();
                    // The localization service is resolved only after this branch has registered
                    // its localization provider. The second argument is the text used when the key
                    // has no value. WindowTitle is assigned on the MainWindowViewModel type rather
                    // than on an instance.
                    MainWindowViewModel.WindowTitle = ServiceLocator.Default.ResolveType<ILocalizationService>().GetValueOrDefault(
                        "Common.ApplicationTitleABCD",
                        "Теоретический экзамен в ГИБДД. Сетевая версия. Сервер");
                    // The factory runs on resolve, so ThemeStyleName is read at that moment, not
                    // at registration. For example, a theme named Blue gives the path
                    // /Pics/Blue/splash.png.
                    _serviceLocator.RegisterType<ISplashScreenService>(registration =>
                        new SplashScreenService($@"/Pics/{CommonConfiguration.ThemeStyleName}/splash.png"));
                }
                else
                {
                    _serviceLocator.RegisterType<IOfficialDbService, GimsDbService>();

                    // The alternative provider loads only language_gims.xml. The factory runs each
                    // time the locator has to create the provider.
                    _serviceLocator.RegisterType<ILocalizationProvider>(registration =>
                    {
                        return new Language(new List<string>
                        {
                            @"language_gims.xml",
                        });
                    });

                    // Same path pattern as the default branch, but it uses splash_gims.png inside
                    // the theme folder.
                    _serviceLocator.RegisterType<ISplashScreenService>(registration =>
                        new SplashScreenService($@"/Pics/{CommonConfiguration.ThemeStyleName}/splash_gims.png"));
                    MainWindowViewModel.WindowTitle = ServiceLocator.Default.ResolveType<ILocalizationService>().GetValueOrDefault(
                        "Common.ApplicationTitleGIMS",
                        "Экзамен. ГИМС. Сервер");
                }
            }
            catch (Exception e)
            {
                // The error is logged here and then rethrown, so the caller still sees the
                // failure.
                Logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Registers the product-specific and shared services, maps view models to views, and
        /// initializes the service settings. The base registrations come first so that the
        /// IViewLocator resolved later is available.
        /// </summary>
        protected override void ConfigureContainer()
        {
            base.ConfigureContainer();
            
            try
            {
                // Adds an NLogCatelListener to Catel's LogManager, so Catel's log messages reach
                // the same NLog output as this class.
                LogManager.AddListener(new NLogCatelListener());
                
                Logger.Trace($@"ConfigureContainer");
                // Reads the configuration registered by RegisterProductConfiguration. It chooses
                // both the service registrations below and the TestViewModel view further down.
                var productConfiguration = _serviceLocator.ResolveType<IProductConfiguration>();
                if (productConfiguration is DefaultConfiguration)
                {
                    _serviceLocator.RegisterType<TestSettingsBaseViewModel, DefaultTestSettingsViewModel>();
                    _serviceLocator.RegisterType<ITestGeneratorFactory, DefaultTestGeneratorFactory>();
                    _serviceLocator.RegisterType<ITicketDetailsService, DefaultTicketDetailsService>();
                    _serviceLocator.RegisterType<EditorLeafGroupProviderViewModelBase, DefaultLeafGroupProviderViewModel>();
                    _serviceLocator.RegisterType<CaptionTestQuestionsViewModelBase, DefaultCaptionTestQuestionsViewModel>();
                    _serviceLocator.RegisterType<CaptionEditorQuestionsViewModelBase, DefaultCaptionEditorQuestionsViewModel>();
                    _serviceLocator.RegisterType<EditorUserTicketProviderViewModelBase, DefaultUserTicketProviderViewModel>();
                    _serviceLocator.RegisterType<IServiceSettings, ServiceSettings>();
                    _serviceLocator.RegisterType<IImageService, ImageService>();
                    _serviceLocator.RegisterType<IMigrationOfficialDBSource, MigrationOfficialDbSource>();
                    _serviceLocator.RegisterType<IMigrationIncrementalDBSource, MigrationIncrementalDbSource>();
                    // The factory resolves DbQuestionService and DbCatalogizerService only when
                    // IGimsCatalogizer is first requested. So their registration further below is
                    // enough, provided nothing resolves IGimsCatalogizer before then. The fixed
                    // string is passed to the constructor as a third argument.
                    _serviceLocator.RegisterType<IGimsCatalogizer>(registration => new GimsCatalogizer(_serviceLocator.ResolveType<DbQuestionService>(),
                        _serviceLocator.ResolveType<DbCatalogizerService>(), "Теоретический экзамен в ГИБДД. Сетевая версия."));
                }
                else
                {
                    _serviceLocator.RegisterType<ITestGeneratorFactory, GimsTestGeneratorFactory>();
                    _serviceLocator.RegisterType<TestSettingsBaseViewModel, GimsTestSettingsViewModel>();
                    // In the alternative branch, the locator builds GimsCatalogizer itself from
                    // its constructor, with no extra string argument.
                    _serviceLocator.RegisterType<IGimsCatalogizer, GimsCatalogizer>();
                    _serviceLocator.RegisterType<EditorLeafGroupProviderViewModelBase, GimsLeafGroupProviderViewModel>();
                    _serviceLocator.RegisterType<CaptionTestQuestionsViewModelBase, GimsCaptionTestQuestionsViewModel>();
                    _serviceLocator.RegisterType<CaptionEditorQuestionsViewModelBase, GimsCaptionEditorQuestionsViewModel>();
                    // Also registers the view model under its own type, so it can be resolved
                    // directly as well as through EditorLeafGroupProviderViewModelBase.
                    _serviceLocator.RegisterType<GimsLeafGroupProviderViewModel>();
                    _serviceLocator.RegisterType<EditorUserTicketProviderViewModelBase, GimsUserTicketProviderViewModel>();
                    _serviceLocator.RegisterType<ITicketDetailsService, GimsTicketDetailsService>();
                    _serviceLocator.RegisterType<IServiceSettings, GimsServiceSettings>();
                    _serviceLocator.RegisterType<IImageService, GimsImageService>();
                    _serviceLocator.RegisterType<IMigrationOfficialDBSource, MigrationGimsDbSource>();
                    _serviceLocator.RegisterType<IMigrationIncrementalDBSource, MigrationGimsIncrementalDbSource>();
                }
                
                // Shared registrations follow; both product variants get them. Registering an
                // interface again replaces the earlier mapping in the locator.
                _serviceLocator.RegisterType<IUserDbService, UserDbService>();
                _serviceLocator.RegisterType<ISchoolService, SchoolService>();
                _serviceLocator.RegisterType<IQuestionCategoryService, QuestionCategoryService>();
                _serviceLocator.RegisterType<IAnswerService, AnswerService>();
                _serviceLocator.RegisterType<ITicketCategoryService, TicketCategoryService>();
                _serviceLocator.RegisterType<IQuestionService, QuestionService>();
                _serviceLocator.RegisterType<IExamStudentService, ExamStudentService>();
                _serviceLocator.RegisterType<ITicketService, TicketService>();
                _serviceLocator.RegisterType<IInstructorService, InstructorService>();
                _serviceLocator.RegisterType<IExamService, ExamService>();
                _serviceLocator.RegisterType<IExamStudentService, ExamStudentService>();
                _serviceLocator.RegisterType<IGroupService, GroupService>();
                _serviceLocator.RegisterType<IStudentCategoryService, StudentCategoryService>();
                _serviceLocator.RegisterType<IStudentService, StudentService>();
                _serviceLocator.RegisterType<IExamStudentGimsService, ExamStudentGimsService>();
                _serviceLocator.RegisterType<ITestTypeService, TestTypeService>();
                _serviceLocator.RegisterType<IReportExporter, GimsReportExporter>();
                _serviceLocator.RegisterType<IDBUpdateService, DBUpdateService>();
               
                _serviceLocator.RegisterType<IUserDbService, UserDbService>();
                _serviceLocator.RegisterType<IDatabaseCheckService, DatabaseCheckService>();
                _serviceLocator.RegisterType<IBackupService, BackupService>();
                _serviceLocator.RegisterType<TestSettingsBase>();
                _serviceLocator.RegisterType<DbQuestionService>();
                _serviceLocator.RegisterType<DbCatalogizerService>();
                _serviceLocator.RegisterType<IUserTicketDbService, UserTicketDbService>();
                _serviceLocator.RegisterType<IMsgWindowService, MsgWindowServiceImpl>();
                _serviceLocator.RegisterType<IProgressFormService, ProgressFormService>();
                _serviceLocator.RegisterType<IPreviewQuestionService, PreviewQuestionService>();
                _serviceLocator.RegisterType<IEditStudentService, EditStudentService>();
                _serviceLocator.RegisterType<IImageAccessService, ImageAccessService>();
                _serviceLocator.RegisterType<IMigrationLiteDBService, MigrationLiteDBService>();
                _serviceLocator.RegisterType<LiteDBUpdateService>();
                _serviceLocator.RegisterType<ILoginService, LoginService>();
                _serviceLocator.RegisterType<IRestService, RestService>();
                _serviceLocator.RegisterType<IConnectionCheckService, ServerConnectionCheckService>();
                _serviceLocator.RegisterType<GroupModel>();
                _serviceLocator.RegisterType<GroupControlModel>();
                _serviceLocator.RegisterType<StudentModel>();
                _serviceLocator.RegisterType<TestModel>();
                _serviceLocator.RegisterType<StudentControlModel>();
                _serviceLocator.RegisterType<TestControlModel>();
                // UserTicketControlModel is the one registration that explicitly asks for a
                // singleton, so every resolve returns one shared instance.
                _serviceLocator.RegisterType<UserTicketControlModel>(RegistrationType.Singleton);
                _serviceLocator.RegisterType<TestListControlModel>();
                _serviceLocator.RegisterType<TestEditorControlModel>();
                _serviceLocator.RegisterType<InstructorPageControlModel>();

                //views!
                IViewLocator viewLocator = _serviceLocator.ResolveType<IViewLocator>();

                // Each call tells Catel's view locator which view to build for a view model type.
                // A view model without a mapping here falls back to Catel's naming conventions.
                viewLocator.Register(typeof(InstructorPageViewModel), typeof(InstructorPage));
                viewLocator.Register(typeof(InspectorPageViewModel), typeof(InspectorPage));
                viewLocator.Register(typeof(AdminPageViewModel), typeof(AdminPage));
                viewLocator.Register(typeof(UserNewPasswordViewModel), typeof(UserNewPassword));
                viewLocator.Register(typeof(LoginFormViewModel), typeof(LoginForm));
                viewLocator.Register(typeof(EditUserViewModel), typeof(EditUserForm));
                viewLocator.Register(typeof(ServerConnectionViewModel), typeof(ServerConnectionForm));
                viewLocator.Register(typeof(GroupListViewModel), typeof(GroupControl));
                viewLocator.Register(typeof(StudentViewModel), typeof(StudentContainer));
                viewLocator.Register(typeof(GroupViewModel), typeof(GroupContainer));
                viewLocator.Register(typeof(TestControlViewModel), typeof(TestControl));
                viewLocator.Register(typeof(DefaultTestSettingsViewModel), typeof(TestSettings));
                viewLocator.Register(typeof(GimsTestSettingsViewModel), typeof(GimsSettingsView));
                viewLocator.Register(typeof(StudentDistributionViewModel), typeof(StudentDistribution));
                viewLocator.Register(typeof(TestEditorViewModel), typeof(TestEditorView));
                viewLocator.Register(typeof(TestListViewModel), typeof(TestListView));
                viewLocator.Register(typeof(DefaultLeafGroupProviderViewModel), typeof(DefaultLeafGroupProviderView));
                viewLocator.Register(typeof(GimsLeafGroupProviderViewModel), typeof(GimsLeafGroupProviderView));
                viewLocator.Register(typeof(GimsCaptionTestQuestionsViewModel), typeof(GimsCaptionTestQuestionsView));
                viewLocator.Register(typeof(GimsCaptionEditorQuestionsViewModel), typeof(GimsCaptionEditorQuestionsView));
                viewLocator.Register(typeof(DefaultCaptionTestQuestionsViewModel), typeof(DefaultCaptionTestQuestionsView));
                viewLocator.Register(typeof(DefaultCaptionEditorQuestionsViewModel), typeof(DefaultCaptionEditorQuestionsView));
                viewLocator.Register(typeof(GimsUserTicketProviderViewModel), typeof(GimsUserTicketProviderView));
                viewLocator.Register(typeof(DefaultUserTicketProviderViewModel), typeof(DefaultUserTicketProviderView));
                viewLocator.Register(typeof(PrintStudentFormViewModel), typeof(PrintStudentForm));
                viewLocator.Register(typeof(StudentReportViewModel), typeof(StudentReportView));
                viewLocator.Register(typeof(TestProcessControlViewModel), typeof(TestProcessControlView));
                // Two view model types share TestProcessControlView, so that view has to work with
                // either one as its data context.
                viewLocator.Register(typeof(ReportTestProcessControlViewModel), typeof(TestProcessControlView));
                viewLocator.Register(typeof(PrintStudentFormFilterViewModel), typeof(PrintStudentFormFilterView));
                viewLocator.Register(typeof(TestTopicViewModel), typeof(GimsTestTopicView));
                // Three ticket view model types share UserTicketView.
                viewLocator.Register(typeof(TestTicketViewModel), typeof(UserTicketView));
                viewLocator.Register(typeof(OutdatedTestTicketModel), typeof(UserTicketView));
                viewLocator.Register(typeof(FakeTestTicketViewModel), typeof(UserTicketView));
                
                // TestViewModel maps to a different view in each product variant. Only the
                // alternative variant registers the client test settings view.
                if (productConfiguration is DefaultConfiguration)
                {
                    viewLocator.Register(typeof(TestViewModel), typeof(DefaultTestView));
                }
                else
                {
                    viewLocator.Register(typeof(TestViewModel), typeof(GimsTestView));
                    viewLocator.Register(typeof(GimsClientTestSettingsViewModel), typeof(GimsClientTestSettingsView));
                }

                // This relies on IOfficialDbService, which was registered in
                // RegisterProductConfiguration. The names of both databases go to the settings
                // service before anything reads them.
                var officialDbService = _serviceLocator.ResolveType<IOfficialDbService>();
                var userDbService = _serviceLocator.ResolveType<IUserDbService>();
                _serviceLocator.ResolveType<IServiceSettings>()
                    .Initialization(officialDbService.DBName, userDbService.DBName);
                
                // Stores the resolved service in a static holder, so code that does not use the
                // locator can still reach it.
                ImageAccessServiceManager.ImageAccessService = _serviceLocator.ResolveType<IImageAccessService>();
                Logger.Trace($@"Initialize services ended");
            }
            catch (Exception e)
            {
                {
                    // On failure, a database rejected by HasFeature ends the process with a
                    // message. Any other failure is rethrown for the bootstrapper to handle.
                    Logger.Error(e);
                    var msgWindowService = _serviceLocator.ResolveType<IMsgWindowService>();
                    var localizationService = _serviceLocator.ResolveType<ILocalizationService>();
                    // Argument.IsNotNull throws if either resolve returned null. That exception
                    // leaves the catch block in place of the original error.
                    Argument.IsNotNull(() => msgWindowService);
                    Argument.IsNotNull(() => localizationService);

                    if (!HasFeature())
                    {
                        // This call ends the process, so nothing runs after it in this path.
                        DatabaseNotSupportedForProduct(msgWindowService, localizationService);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// The shell is always a new MainWindow. Its view model is attached later, in
        /// InitializeShell.
        /// </summary>
        protected override DependencyObject CreateShell()
        {
            return new MainWindow();
        }

        protected override void InitializeShell()
        {
            // A null shell is skipped. A DependencyObject that is not a Window matches no case, so
            // nothing is done with it.
            switch (Shell)
            {
                case null: break;
                case Window mainWindow:
                    // TypeFactory builds the view model and fills its constructor dependencies
                    // from the registered services.
                    mainWindow.DataContext = TypeFactory.Default.CreateInstance<MainWindowViewModel>();

                    // Throws if the factory did not produce a data context. In that case the
                    // window is never shown.
                    Argument.IsNotNull("InitializeShell.MainWindowViewModel", mainWindow.DataContext);
                
                    // Makes this window the application's main window. A null owner keeps it from
                    // being tied to any other window.
                    Application.Current.MainWindow = mainWindow;
                    mainWindow.Owner = null;
                    mainWindow.NoFlickeringShow();
                    break;
            }
            
        }
        /// <summary>
        /// Registers one boot task, named beforeShell, which runs the startup checks in
        /// BeforeShell.
        /// </summary>
        protected override void InitializeBootTasks(IList<ITask> bootTasks)
        {
            bootTasks.Add(new ActionTask("beforeShell", _ =>
            {
                BeforeShell();
            }));
        }

        /// <summary>
        /// The startup checks run in a fixed order. First the product feature, then the database
        /// file, then the automatic backup. After that come the LiteDB and database updates, the
        /// connections to both user databases, and finally the login. Any failure outside the
        /// backup step is logged and rethrown.
        /// </summary>
        private void BeforeShell()
        {
            try
            {
                var msgWindowService = _serviceLocator.ResolveType<IMsgWindowService>();
                var localizationService = _serviceLocator.ResolveType<ILocalizationService>();
                Argument.IsNotNull(() => msgWindowService);
                Argument.IsNotNull(() => localizationService);

                // An unsupported database shows a message and ends the process before any file
                // check or update runs.
                if (!HasFeature())
                {
                    DatabaseNotSupportedForProduct(msgWindowService, localizationService);
                }

                var databaseCheckService = ServiceLocator.Default.ResolveType<IDatabaseCheckService>();
                // The database file state is invalidated first, so the existence check that
                // follows is not based on an earlier result. If the file is missing, the process
                // exits with code 0.
                databaseCheckService.InvalidateDbFile();
                if (!databaseCheckService.CheckDbFileExistence())
                {
                    Environment.Exit(0);
                    return;
                }

                // The backup step has its own try block, so any backup failure is only logged and
                // startup continues.
                try
                {
                    var serviceSettings = ServiceLocator.Default.ResolveType<IServiceSettings>();
                    if (serviceSettings.BackupActive)
                    {
                        if (System.IO.Directory.Exists(serviceSettings.BackupPath))
                        {
                            // Backs up once the configured number of days has passed since the
                            // last backup. For example, a last backup 10 days ago with BackupDays
                            // set to 7 gives 10 >= 7, so a backup runs. With BackupDays set to 0,
                            // a backup runs on every start.
                            if ((DateTime.Now - serviceSettings.LastBackup).TotalDays >= serviceSettings.BackupDays)
                            {
                                Logger.Info("AutoBackup is begun");
                                var userDbService = ServiceLocator.Default.ResolveType<IUserDbService>();
                                // The user database is connected before the backup, and before the
                                // null check on the next line.
                                userDbService.Connect();
                                Argument.IsNotNull(() => userDbService);
                                var userTicketDbService = ServiceLocator.Default.ResolveType<IUserTicketDbService>();
                                Argument.IsNotNull(() => userTicketDbService);
                                var backupService = ServiceLocator.Default.ResolveType<IBackupService>();
                                Argument.IsNotNull(() => backupService);
                                // Backs up both the user ticket database and the user database
                                // into one file. The file is in BackupPath and its name is the
                                // day, month and four-digit year separated by underscores,
                                // followed by auto_backup.backup.
                                backupService.Backup(new List<ISerializableDb> { userTicketDbService, userDbService },
                                    serviceSettings.BackupPath + @"\" + DateTime.Now.ToString("dd_MM_yyyy_") +
                                    @"auto_backup.backup");
                                // LastBackup is saved only after Backup returns. A failed backup
                                // therefore leaves the old date in place, and the next start tries
                                // again.
                                serviceSettings.LastBackup = DateTime.Now;
                                serviceSettings.SaveSettings();
                                Logger.Info("AutoBackup is completed");
                            }
                        }
                        else
                            MsgWindow.Show(MessageText.DBAutoBackupNoPath);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                    // ignored
                }

                // The ?. operators skip a service that resolves to null. The LiteDB update runs
                // before the main database update, which receives a connection string built from
                // the configured DBPath.
                _serviceLocator.ResolveType<LiteDBUpdateService>()?.Update();

                var dbUpdateService = _serviceLocator.ResolveType<IDBUpdateService>();
                var localSettingsService = _serviceLocator.ResolveType<IServiceSettings>();
                dbUpdateService?.Update(DefaultConfiguration.GetConnectionString(localSettingsService.DBPath));

                // Both user databases are connected after the updates and before login.
                _serviceLocator.ResolveType<IUserDbService>()?.Connect();
                var userTicketDbService1 = ServiceLocator.Default.ResolveType<IUserTicketDbService>();
                userTicketDbService1.Connect();
                
                var logingService = _serviceLocator.ResolveType<ILoginService>();
                Argument.IsNotNull(() => logingService);
                // ShowDialog returns a nullable bool, and GetValueOrDefault turns null into false.
                // So both a cancelled dialog and a null result end the process.
                if (!logingService.ShowDialog().GetValueOrDefault())
                {
                    Environment.Exit(0);
                }
            }
            catch (AggregateException ae)
            {
                // Flatten unwraps nested AggregateExceptions, so each inner error is logged on its
                // own before the whole exception is rethrown.
                foreach (var ex in ae.Flatten().InnerExceptions)
                {
                    Logger.Error(ex);
                }
                throw;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                throw;
            }
        }
        
        /// <summary>
        /// Returns true only when the official database info can be read and ProtectionWrapper
        /// accepts its list of supported product ids. A null service, null info or any thrown
        /// exception is logged and gives false.
        /// </summary>
        public bool HasFeature()
        {
            try
            {
                var dbService = ServiceLocator.Default.ResolveType<IOfficialDbService>();
                Argument.IsNotNull(() => dbService);
                DBInfo dbInfo = dbService.GetDBinfo();
                Argument.IsNotNull(() => dbInfo);
                
                if (!ProtectionWrapper.HasFeature(dbInfo.SupportedProductIdList))
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Shows the localized message, or the built-in fallback text, and then ends the process
        /// with exit code 0. Callers never continue past this call.
        /// </summary>
        private void DatabaseNotSupportedForProduct(IMsgWindowService msgWindowService, ILocalizationService localizationService)
        {
            msgWindowService.Show(localizationService.GetValueOrDefault(
                            "Database.HaspFeatureNotFound",
                            "База данных не совместима с продуктом. Необходимо переустановить продукт или ключ защиты."));
                        Environment.Exit(0);
        }

        /// <summary>
        /// Sets up AutoMapper's static mapper for the whole process, so it must run before any
        /// Mapper.Map call. Members that are not configured below are matched by name, following
        /// AutoMapper's conventions.
        /// </summary>
        public void InitAutoMapper()
        {
            Mapper.Initialize(cfg =>
            {
                // The server-side test settings view models map to their client counterparts in
                // one direction only.
                cfg.CreateMap<GimsTestSettingsViewModel, GimsClientTestSettingsViewModel>();
                
                cfg.CreateMap<DefaultTestSettingsViewModel,DefaultClientTestSettingsViewModel>();

                // ReverseMap allows mapping in both directions between the database entities and
                // the Group and Student models.
                cfg.CreateMap<Group,GroupModel>().ReverseMap();
                
                cfg.CreateMap<Student,StudentModel>().ReverseMap();

                // QuestionIdResolver builds the block contract's QuestionIdList; it is not copied
                // from a member of the same name.
                cfg.CreateMap<TestingBlock, GimsBlockContract>()
                    .ForMember(m=>m.QuestionIdList, opt => opt.MapFrom<QuestionIdResolver>());
                
                // The question contract renames fields: Text becomes QuestionText,
                // ImageInfoStableId becomes ImageId, and StableId becomes ID. AnswersResolver
                // builds the answers.
                cfg.CreateMap<RalveVex.SharedDTO.Question, QuestionContract>()
                    .ForMember(m => m.Answers, opt => opt.MapFrom<AnswersResolver>())
                    .ForMember(m => m.QuestionText, opt => opt.MapFrom(mf => mf.Text))
                    .ForMember(m => m.ImageId, opt => opt.MapFrom(mf => mf.ImageInfoStableId))
                    .ForMember(m => m.ID, opt => opt.MapFrom(mf => mf.StableId));
                
                // Client test settings and GimsTestSettings map in both directions.
                cfg.CreateMap<GimsClientTestSettingsViewModel, GimsTestSettings>().ReverseMap();
            });
        }
    }
}
