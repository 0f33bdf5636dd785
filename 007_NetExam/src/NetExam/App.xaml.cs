/*
 * Boots the WPF application: the constructor prepares the event aggregator, localization, edition
 * and main window, and OnStartup runs the startup sequence behind a splash screen. OnStartup
 * checks the version and for an already open window, then calls InitializeUnityContainer. That
 * method registers services and SQLite factories, checks the user database and runs the database
 * updater. OnStartup then checks the content databases and shows the login form before calling
 * base.OnStartup. The void database checks report failure through _startupAborted, which their
 * callers read. After login, DestroySplash replaces the registered splash with a
 * DummySplashScreenService, and OnExit disposes the container.
 */
using Common;
using Dorleria.EF.Common;
using Dorleria.IA_Testing;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.DatabasePathService.Abstractions;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.SQLite.Sql;
using Dorleria.NetExam.Shared;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Localization;
using Dorleria.Toolkit.MVVM;
using Dorleria.Toolkit.Notifications;
using Dorleria.Toolkit.Patterns.EventAggregator;
using Dorleria.Toolkit.WPF.Splash;
using Dorleria.Toolkit.WPF.Extensions;
using Microsoft.Practices.Unity;
using NetExam.Notifications.Delayed;
using SharedNetExam;
using NetExam.DB;
using NetExam.Events;
using NetExam.Forms;
using NetExam.Settings;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace NetExam
{
    public sealed partial class App : Dorleria.NetExam.Shared.Application
    {
        /// <summary>
        /// Built in the constructor; OnStartup reads its Version, and MainWindow and the error
        /// boxes use its Title.
        /// </summary>
        private readonly Edition _edition;
        /// <summary>
        /// Created at field initialization so the constructor and OnStartup can register into it;
        /// OnExit disposes it.
        /// </summary>
        private readonly IUnityContainer _container = new UnityContainer();

        /// <summary>
        /// Менеджер событий приложения
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Сервис загрузки главного окна программы
        /// </summary>
        private SplashScreenService _splash;

        /// <summary>
        /// Set by the login handlers and cleared on UserLoggedOutEvent; exposed through
        /// CurrentUser.
        /// </summary>
        private Instructor _currentUser;

        /// <summary>
        /// Set by InvalidateUserDb and InvalidateContentDbs after they call Shutdown. Shutdown does
        /// not stop the running method, so their callers test this flag and return.
        /// </summary>
        private bool _startupAborted;

        /// <summary>
        /// Kept as a field so DestroySplash can remove the registered splash from the container and
        /// register a replacement.
        /// </summary>
        private TransientLifetimeManager
            _splashScreenLifetimeManager = new TransientLifetimeManager();

        /// <summary>
        /// DestroySplash registers the dummy notification target with this manager and renews the
        /// manager on each replacement.
        /// </summary>
        private TransientLifetimeManager
            _notificationTargetLifetimeManager = new TransientLifetimeManager();

        /// <summary>
        /// Order matters: MainWindow's field initializer reads App.Current.EventAggregator, and its
        /// constructor reads App.Current.Edition for the title. Both must be assigned before new
        /// MainWindow() runs.
        /// </summary>
        public App()
        {
            InitializeComponent();
            InitializeAdditionalResources();

            _eventAggregator = new EventAggregatorFactory().Create();

            // The localization provider is set before Edition is built, because Edition receives
            // LocalizationService.Instance.
            LocalizationService.Instance.LocalizationProvider = Language.Instance;

            _edition = new Edition(CommonConfiguration.ProductEdition, LocalizationService.Instance);

            MainWindow = new MainWindow();

            _eventAggregator.GetEvent<UserLoggedInEvent>().Subscribe(OnUserLoggedIn);
            _eventAggregator.GetEvent<UserLoggedOutEvent>().Subscribe(OnUserLoggedOut);

            ServiceSettings.InvalidateSettings();
        }

        internal Edition Edition { get { return _edition; } }

        /// <summary>
        /// Has the same effect as OnUserLoggedIn: shows the splash again and stores the user.
        /// </summary>
        public void OnLoggedIn(Instructor loginLoggedInUser)
        {
            _splash.Do(x => x.Show());
            _currentUser = loginLoggedInUser;
        }

        /// <summary>
        /// Handler for UserLoggedInEvent, subscribed in the constructor.
        /// </summary>
        public void OnUserLoggedIn(Instructor user)
        {
            _splash.Do(x => x.Show());
            _currentUser = user;
        }

        private void OnUserLoggedOut() { _currentUser = null; }
        public Instructor CurrentUser { get { return _currentUser; } }

        /// <summary>
        /// If the file at DBPath is missing, a pending update file is moved into place as
        /// ConnectionBuilder.DatabaseFile. With no update, startup is aborted. Example: database
        /// missing and update present gives a move, so the delete check below finds nothing.
        /// Database present and update present means the update file is deleted without being
        /// moved.
        /// </summary>
        private void InvalidateUserDb()
        {
            if (!File.Exists(ServiceSettings.Current.DBPath))
            {
                bool updated = false;
                if (ConnectionBuilder.UpdateExists)
                {
                    File.Move(ConnectionBuilder.UpdateFileName, ConnectionBuilder.DatabaseFile);
                    updated = true;
                }
                if (!updated)
                {
                    MsgWindow.Show(LocalizableString.Create("Common.DBIsNotFound", "База данных не найдена."));
                    Shutdown();
                    _startupAborted = true;
                    return;
                }
            }
            if (File.Exists(ConnectionBuilder.UpdateFileName))
            {
                // удаляем лишние файлы от обновления базы данных
                File.Delete(ConnectionBuilder.UpdateFileName);
            }
        }

        /// <summary>
        /// Resolves the path service from the container, so it must run after
        /// InitializeUnityContainer. Each entry's Value is a directory and its Key selects the file
        /// name, and the two are joined. The first missing file aborts startup. An empty list
        /// passes.
        /// </summary>
        private void InvalidateContentDbs()
        {
            var dbPathCollectionService = this._container.Resolve<IDatabasePathCollectionService>();
            var paths = dbPathCollectionService.GetDataBasePathList();

            foreach (var path in paths)
            {
                string dataBasePath = ((Dorleria.Utilities.Catalogizer.LiteDB.SelfPropelled.Services.IDatabasePathService)
                    dbPathCollectionService).GetDataBasePath(path.Key);

                string dbFilePath = Path.Combine(path.Value, dataBasePath);
                if (!File.Exists(dbFilePath))
                {
                    MsgWindow.Show(LocalizableString.Create("Common.DBIsNotFound", "База данных не найдена."));
                    Shutdown();
                    _startupAborted = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Each early exit calls Shutdown and returns. Once the splash exists, it is also disposed.
        /// base.OnStartup runs only after every check and a successful login.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // The theme brushes are registered before any window is shown.
            ChangeTheme();

            NLoggerWrapper.Info("OnStartup");

            try
            {
                // Проверяем, что версия программы задана, если нет, то закрываем
                if (_edition.Version == new Version())
                {
                    // new Version() is 0.0, so an unset edition version ends startup here.
                    Shutdown();
                    NLoggerWrapper.Info("OnStartup: version");
                    return;
                }

                // Проверяем, что окна с именем не существует

                string title = NetExam.MainWindow.MainWindowTitle;
                // && binds tighter than ||: startup stops if the title is null and the build is
                // unprotected, or if ExistWindow(title) returns true.
                if (title == null && !Common.Common.IsProtected || WinAPI.ExistWindow(title))
                {
                    Shutdown();
                    NLoggerWrapper.Info("OnStartup: !isProtected");
                    return;
                }
            }
            catch (Exception ex)
            {
                NLoggerWrapper.Exception(ex);
                Shutdown();
                return;
            }

            _splash = new SplashScreenService(Current.DefaultImage.ToString());
            // Registered before container initialization so services built during it can resolve
            // the splash and its notification target.
            _container.RegisterInstance<ISplashScreenService>(_splash, _splashScreenLifetimeManager)
                .RegisterInstance<INotificationTarget>(_splash.NotificationTarget);
            _splash.Show();

            _splash.AddStatusMessage(LocalizableString.Create("Startup.Init", "Загрузка приложения..."));
            _splash.AddStatusMessage(LocalizableString.Create("Startup.InitEventMgr", "Регистрация системных событий"));

            try
            {
                // A false result covers failed checks, a failed update and the --updateDbOnly
                // mode.
                if (!InitializeUnityContainer(e))
                {
                    _splash.Dispose();
                    Shutdown();
                    NLoggerWrapper.Info("OnStartup: !InitializeUnityContainer");
                    return;
                }
            }
            catch (Exception ex)
            {
                _splash.Dispose();
                Shutdown();
                NLoggerWrapper.Exception(ex);
                return;

            }
            // Injects container dependencies into the shared static view-model context.
            _container.BuildUp(ContextViewModelBase<AppContextViewModel>.Context);
            // --runTestOnly stops after the container and database update have been set up, before
            // content checks and login.
            if (e.Args.Any(x => x == "--runTestOnly"))
            {
                Shutdown();
                NLoggerWrapper.Info("OnStartup: runTestOnly");
                _splash.Dispose();
                return;
            }

            // The content databases are checked only after the container is built, because their
            // path service is resolved from it.
            InvalidateContentDbs();
            if (_startupAborted)
            {
                _splash.Dispose();
                return;
            }

            _splash.AddStatusMessage(LocalizableString.Create("Startup.Login", "Авторизация пользователя"));
            // The splash is hidden while the login form is shown. A failed or cancelled
            // authorization shuts the application down.
            _splash.Hide();
            if (!LoginForm.ExecuteAuthorize())
            {
                _splash.Dispose();
                Shutdown();
                NLoggerWrapper.Info("OnStartup: !ExecuteAuthorize");
                return;
            }

            // The splash is shown again while base startup and the main window work proceed.
            _splash.Do(x => x.Show());
            base.OnStartup(e);
        }

        /// <summary>
        /// Returns false to stop startup. It may already have called Shutdown, as in
        /// --updateDbOnly, and OnStartup calls it again.
        /// </summary>
        private bool InitializeUnityContainer(StartupEventArgs e)
        {
            IIoCRegistrator registrator = _container.AsRegistrator();
            _container.RegisterSelfAsIoC().RegisterInstance(registrator).RegisterInstance(_eventAggregator)
                .RegisterInstance((ILocalizationProvider)Language.Instance).RegisterInstance<ILocalizationService>(LocalizationService.Instance);

            _splash.AddStatusMessage(LocalizableString.Create("Startup.InitDB", "Настройка базы данных"));

            var connString = ConnectionBuilder.CreateConnectionString(ServiceSettings.Current.DBPath);

            string ticketsConnectionString = ConnectionBuilder.CreateConnectionString(ServiceSettings.Current.DBTicketsPath);

            // A named string registration, so consumers can request the tickets connection string
            // by the name "ticketsDatabaseConnectionString".
            _container.RegisterInstance(typeof(string), "ticketsDatabaseConnectionString", ticketsConnectionString,
                new ContainerControlledLifetimeManager());

            var sqliteConnectionFactory = new SQLiteConnectionFactory();
            // The static SQLite factories are set before the unit-of-work factory and initializers
            // that may use them.
            SqlDatabaseConnectionFactory.Current = sqliteConnectionFactory;
            SqlDatabaseCreator.Current = new SQLiteDatabaseCreator();

            var unitOfWorkFactory = new Dorleria.NetExam.Infrastructure.Shared.UnitOfWorkFactory<System.Data.SQLite.SQLiteConnection>(connString, sqliteConnectionFactory);
            _container.RegisterInstance<IUnitOfWorkFactory>(unitOfWorkFactory)
                .RegisterInstance<IDelayedNotificationService>(NotificationService<MessageBoxDelayedProvider>.Default);
            try
            {
                _splash.AddStatusMessage(LocalizableString.Create("Startup.UpdateDb", "Обновление базы данных"));
                // The user database file is put in place before the first unit of work is created
                // and registered.
                InvalidateUserDb();
                if (_startupAborted)
                    return false;
                IUnitOfWork unitOfWork = unitOfWorkFactory.Create();
                _container.RegisterInstance(unitOfWork);
            }
            catch (Exception ex)
            {
                MsgWindow.Show(ex.Message, Edition.Title);
                NLoggerWrapper.Exception(ex.ToString(), ex);
                return false;
            }

            // The DAL and SQLite initializers run only after the unit of work is registered.
            DALInitializer.Initialize(registrator, ServiceSettings.FullSettingsDir);
            Dorleria.NetExam.Infrastructure.SQLite.SqliteInitializer.Initialize(registrator);

            // BuildUp with a type injects into the static members of Database and ObjectFactory.
            _container.BuildUp(typeof(Database));
            _container.BuildUp(typeof(ObjectFactory));

            try
            {
                // An updater exception is shown with the edition title, logged, and stops startup.
                DbUpdater.TryUpdateDb(_container);
            }
            catch (Exception ex)
            {
                MsgWindow.Show(ex.Message, Edition.Title);
                NLoggerWrapper.Exception(ex.ToString(), ex);
                return false;
            }


            // --updateDbOnly ends the run once the database update has completed.
            if (e.Args.Any(x => x == "--updateDbOnly"))
            {
                Shutdown();
                NLoggerWrapper.Info("InitializeUnityContainer: updateDbOnly");
                return false;
            }

            return true;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _container.Dispose();
            base.OnExit(e);
        }

        private void ChangeTheme()
        {
            // The path is built from the theme name. For example, "Dark" gives
            // "/Resources/Dark/Colours_Brushes.xaml".
            this.RegisterResource("/Resources/" + CommonConfiguration.ThemeStyleName + "/Colours_Brushes.xaml");
        }

        /// <summary>
        /// Called from MainWindow after login. It disposes the real splash, clears both
        /// registrations and registers a DummySplashScreenService in their place. A second call
        /// does nothing, because _splash is then null.
        /// </summary>
        internal void DestroySplash()
        {
            if (_splash != null)
            {
                using (_splash)
                {
                    _splash.Hide();
                    _splash = null;
                    _splashScreenLifetimeManager.RemoveValue();
                    _notificationTargetLifetimeManager.RemoveValue();
                }
                // New lifetime managers are needed because the old ones had their values removed.
                _splashScreenLifetimeManager = new TransientLifetimeManager();
                _notificationTargetLifetimeManager = new TransientLifetimeManager();
                var dummy = new DummySplashScreenService();
                _container.RegisterInstance<ISplashScreenService>(dummy, _splashScreenLifetimeManager)
                    .RegisterInstance<INotificationTarget>(dummy, _notificationTargetLifetimeManager);
            }
        }

        public IEventAggregator EventAggregator { get { return _eventAggregator; } }

        /// <summary>
        /// Hides the base Current to return it already cast to App.
        /// </summary>
        public new static App Current
        {
            get
            {
                return (App)System.Windows.Application.Current;
            }
        }

    }
}
