/*
 * Main window view model. On construction it reads the current user from IInstructorService to
 * fill the header texts, chooses the page view model for that user type, initialises the network
 * client manager for the product configuration, starts local services and loads the logo.
 * TestControlModel is shared with the chosen page: the user type sets its IsExam flag, and its
 * IsStarted flag blocks a restart. The restart command closes this view model and, if the
 * application then reports it is closing, takes a named mutex and starts the executing assembly
 * again with a duplicate-check switch.
 */
namespace Dorleria.NetExam.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media.Imaging;

    using Catel;
    using Catel.Data;
    using Catel.IoC;
    using Catel.MVVM;
    using Catel.Windows;
    using Common;

    using Dorleria.Toolkit.Localization;

    using Models;

    using NetExamService;

    using Service;

    using Settings;

    using SharedNetExam;

    public class MainWindowViewModel : ViewModelBase
    {
        #region Поля

        private readonly TestControlModel _testControlModel;

        private readonly ILocalizationService _localizationService;

        private readonly IMsgWindowService _msgWindowService;

        /// <summary>
        /// Блокировка запуска второй копии приложения
        /// </summary>
        private static Mutex restartMutex;

        #endregion

        #region Свойства

        /// <summary>
        /// Заголовок окна (класс App дополняет его версией приложения)
        /// </summary>
        public static string WindowTitle { get; set; }

        /// <summary>
        /// Наименование
        /// </summary>
        public string Title
        {
            get { return GetValue<string>(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Модель Вьюмодели страниц на главном окне (обычно страница - юзеркантрол)
        /// </summary>
        public ViewModelBase CurrentViewModel
        {
            get { return GetValue<ViewModelBase>(DisplayPageProperty); }
            set { SetValue(DisplayPageProperty, value); }
        }

        /// <summary>
        /// Тип пользователя
        /// </summary>
        public string UserInfo
        {
            get { return GetValue<string>(UserInfoProperty); }
            set { SetValue(UserInfoProperty, value); }
        }

        /// <summary>
        /// Фамилия пользователя
        /// </summary>
        public string UserLastName
        {
            get { return GetValue<string>(UserLastNameProperty); }
            set { SetValue(UserLastNameProperty, value); }
        }

        /// <summary>
        /// Разделитель после типа пользователя
        /// </summary>
        public string UserSpace
        {
            get { return GetValue<string>(UserSpaceProperty); }
            set { SetValue(UserSpaceProperty, value); }
        }

        /// <summary>
        /// Имя пользователя
        /// </summary>
        public string UserFirstName
        {
            get { return GetValue<string>(UserFirstNameProperty); }
            set { SetValue(UserFirstNameProperty, value); }
        }

        /// <summary>
        /// Отчество пользователя
        /// </summary>
        public string UserMidName
        {
            get { return GetValue<string>(UserMidNameProperty); }
            set { SetValue(UserMidNameProperty, value); }
        }

        /// <summary>
        /// Ник пользователя
        /// </summary>
        public string UserNick
        {
            get { return GetValue<string>(UserNickProperty); }
            set { SetValue(UserNickProperty, value); }
        }

        /// <summary>
        /// Изображение логотипа
        /// </summary>
        public BitmapImage LogoImage
        {
            get { return GetValue<BitmapImage>(LogoImageProperty); }
            set { SetValue(LogoImageProperty, value); }
        }

        /// <summary>
        /// Модель управляющая тестом
        /// </summary>
        public TestControlModel TestControlModel
        {
            get { return GetValue<TestControlModel>(TestControlModelProperty); }
            set { SetValue(TestControlModelProperty, value); }
        }

        #endregion

        /// <summary>
        /// Leaves every field and property unset; DesignTimeMainWindowViewModel below builds on it.
        /// </summary>
        protected MainWindowViewModel()
        {

        }

        public MainWindowViewModel(
            IInstructorService instructorService,
            TestControlModel testControlModel,
            IProductConfiguration productConfiguration,
            ILocalizationService localizationService,
            IServiceSettings serviceSettings,
            IMsgWindowService msgWindowService,
            IImageService imageService)
        {
            // In the designer the constructor stops before any service call, so the fields and
            // properties stay empty.
            if (CatelEnvironment.IsInDesignMode)
            {
                return;
            }

            _testControlModel = testControlModel;
            _localizationService = localizationService;
            _msgWindowService = msgWindowService;

            TestControlModel = testControlModel;

            // WindowTitle is copied once here, so a later change to the static value does not
            // update this window's Title.
            Title = WindowTitle;

            // User type -1 marks an administrator and gets a localized label with a built-in
            // fallback; any other value indexes GetUserTypes(). Example: UserType 2 gives the
            // entry GetUserTypes()[2] followed by a colon.
            UserInfo = string.Format(
                "{0}:",
                instructorService.GetCurrentUser().UserType == -1
                ? _localizationService.GetValueOrDefault("UserType.Administrator", "Администратор")
                : instructorService.GetUserTypes()[instructorService.GetCurrentUser().UserType]);

            UserLastName = string.Format(
               "{0}",
               instructorService.GetCurrentUser().LastName);

            // Empty for the administrator and a single space otherwise, so a separator after the
            // user type appears only for non-administrator users.
            UserSpace = string.Format(
               "{0}",
               instructorService.GetCurrentUser().UserType == -1
               ? $""
               : $" ");

            // First and middle names carry a trailing space and the nick is wrapped in
            // parentheses, so the header parts can be shown one after another without extra
            // spacing.
            UserFirstName = string.Format(
               "{0} ",
               instructorService.GetCurrentUser().FirstName);

            UserMidName = string.Format(
               "{0} ",
               instructorService.GetCurrentUser().MidName);

            UserNick = string.Format(
                "({0})",
                instructorService.GetCurrentUser().Nick);

            CreateViewModelByUserType(instructorService.GetCurrentUserType());

            // The concrete type of the injected configuration selects the server version. A
            // configuration class not listed here makes the dictionary indexer throw
            // KeyNotFoundException, and construction fails.
            var configMap = new Dictionary<Type, EServerVersion>
            {
                { typeof(DefaultConfiguration), EServerVersion.Default },
                { typeof(WeltetorProductConfiguration), EServerVersion.Weltetor }
            };

            NetExamClientManager.Initialize(
                productConfiguration.MaxConnections, 
                configMap[productConfiguration.GetType()]);

            ServiceManager.StartServices(serviceSettings.ServiceRootPath);

            // The Uri(string) constructor needs an absolute URI, so LogoPic must hold one or this
            // line throws.
            LogoImage = new BitmapImage(new Uri(imageService.LogoPic));
        }

        #region RestartCommand

        /// <summary>
        /// Команда перезапуска программы
        /// </summary>
        private Command _restartCommand;

        /// <summary>
        /// Команда перезапуска программы
        /// </summary>
        public Command RestartCommand => _restartCommand ?? (_restartCommand = new Command(Restart, CanRestart));

        /// <summary>
        /// Перезапуск
        /// </summary>
        private void Restart()
        {
            // Restart is refused while a test is running on the shared TestControlModel.
            if (_testControlModel.IsStarted)
            {
                _msgWindowService.Show(MessageText.MainWindowNoCloseLessonIsStart);
                return;
            }

            // A null dialog result counts as No, and nothing happens.
            if (_msgWindowService.Show(MessageText.DBReconnect, string.Empty, MsgWindowType.MsgYesNo) ?? false)
            {
                // Starts the save-and-close of this view model; the new process is launched only
                // if the application then reports that it is closing.
                Close();

                /* Перезапуск */
                if (App.Current.IsClosing)
                {
                    Title = string.Empty;

                    /* перезапуск */
                    var assembly = Assembly.GetExecutingAssembly().Location;

                    /* Дополнительная мьютекс конструкция */
                    restartMutex = new Mutex(true, "RenleViaNetExamRestartMutex");

                    Process.Start(assembly, "--noDuplicateCheck");
                }
            }
        }

        /// <summary>
        /// Можно ли перезапустить
        /// </summary>
        /// <returns>да\нет</returns>
        private bool CanRestart()
        {
            // Always enabled; the running-test and confirmation checks happen inside Restart
            // instead.
            return true;
        }

        #endregion

        #region CloseCommand

        /// <summary>
        /// Описание команды Close
        /// </summary>
        private Command _closeCommand;

        /// <summary>
        /// Get the Close command.
        /// </summary>
        public Command CloseCommand => _closeCommand ?? (_closeCommand = new Command(Close));

        /// <summary>
        /// Выход из программы
        /// </summary>
        private void Close()
        {
            // Shared by the close command and by Restart.
            this.SaveAndCloseViewModelAsync();
        }

        #endregion

        /// <summary>
        /// Создание страницы относящейся к определенному типу пользователя
        /// </summary>
        /// <param name="currentUserType">Тип юзера</param>
        private void CreateViewModelByUserType(UserTypesEnum currentUserType)
        {
            // Admin gets the admin page and leaves IsExam as it was; Inspector sets IsExam to true
            // and Instructor to false. Any other user type matches no case, so CurrentViewModel
            // stays null and the check below throws.
            switch (currentUserType)
            {
                case UserTypesEnum.Admin:
                    CurrentViewModel = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<AdminPageViewModel>();
                    break;
                case UserTypesEnum.Inspector:
                    CurrentViewModel = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<InspectorPageViewModel>();
                    _testControlModel.IsExam = true;
                    break;
                case UserTypesEnum.Instructor:
                    CurrentViewModel = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<InstructorPageViewModel>();
                    _testControlModel.IsExam = false;
                    break;
            }

            Argument.IsNotNull("MainWindowViewModel.CurrentViewModel", CurrentViewModel);
        }
        #region PropertyData
        public static readonly PropertyData TitleProperty = RegisterProperty(nameof(Title), typeof(string), null);
        /// <summary>
        /// Registered under the literal "CurrentViewModel" because the field name differs from the
        /// property; the string must keep matching the property name.
        /// </summary>
        public static readonly PropertyData DisplayPageProperty = RegisterProperty("CurrentViewModel", typeof(ViewModelBase), null);
        public static readonly PropertyData UserInfoProperty = RegisterProperty(nameof(UserInfo), typeof(string), null);
        public static readonly PropertyData UserLastNameProperty = RegisterProperty(nameof(UserLastName), typeof(string), null);
        public static readonly PropertyData UserSpaceProperty = RegisterProperty(nameof(UserSpace), typeof(string), null);
        public static readonly PropertyData UserFirstNameProperty = RegisterProperty(nameof(UserFirstName), typeof(string), null);
        public static readonly PropertyData UserMidNameProperty = RegisterProperty(nameof(UserMidName), typeof(string), null);
        public static readonly PropertyData UserNickProperty = RegisterProperty(nameof(UserNick), typeof(string), null);
        public static readonly PropertyData LogoImageProperty = RegisterProperty(nameof(LogoImage), typeof(BitmapImage), null);
        public static readonly PropertyData TestControlModelProperty = RegisterProperty(nameof(TestControlModel), typeof(TestControlModel), null);
        #endregion
    }

    /// <summary>
    /// Gives the designer a parameterless instance built through the protected constructor, so no
    /// services are needed.
    /// </summary>
    public class DesignTimeMainWindowViewModel : MainWindowViewModel
    {
        public DesignTimeMainWindowViewModel()
            : base()
        {
        }
    }
}
