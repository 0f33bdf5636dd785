/*
 * Runs one testing session in a Catel WPF view model: it tracks network exam clients, assigns
 * students to them and ends the session. The constructor subscribes to static NetExamClientManager
 * events and to the settings view model's CommandExecuted. When StartTestCommand succeeds, it
 * records an Exam, sets IsStarted and builds a TestViewModel for every known client. Later client
 * events are queued onto the UI dispatcher and routed to the TestViewModel whose Name equals the
 * client ID. _studentViewModel is only assigned by OnTestSettingsCommandExecuted, so
 * StudentDistribution and CreateTestViewModel depend on a settings command having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedNetExam;
using SharedNetExam.WCF;
using System.Windows;
using System.Windows.Input;
using Catel;
using Catel.Collections;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Catel.Services;
using Catel.Windows.Threading;
using NLog;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.Localization;
using NetExamService;

namespace Dorleria.NetExam.ViewModels
{
    /// <summary>
    /// TestControlViewModel view model.
    /// </summary>
    public class TestControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Service fields are assigned only by the public constructor after its design-mode check,
        /// so in the designer and in the parameterless constructor they stay null.
        /// </summary>
        private readonly IInstructorService _instructorService;
        private readonly IExamService _examService;
        private readonly IMsgWindowService _msgWindowService;
        private readonly IUIVisualizerService _visualizerService;
        private readonly IProgressFormService _progressFormService;
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// Replaced each time the settings view model executes a command without validation errors.
        /// It is passed to every TestViewModel created afterwards and supplies the student pool for
        /// StudentDistribution.
        /// </summary>
        private StudentControlModel _studentViewModel;

        /// <summary>
        /// Filled once in the constructor with four entries. The TestType change callback indexes
        /// it directly, so every value ever assigned to TestType needs a key here.
        /// </summary>
        private readonly IDictionary<ETestTypes, string> _typeNames;

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// TestControlModel property data.
        /// </summary>
        public static readonly PropertyData TestControlModelProperty = RegisterProperty(nameof(TestControlModel), typeof(TestControlModel));

        /// <summary>
        /// Настройки тестирования
        /// </summary>
        public static readonly PropertyData ExamSettingsViewModelBaseProperty =
            RegisterProperty(nameof(TestSettingsViewModel), typeof(TestSettingsBaseViewModel));

        /// <summary>
        /// Defaults to Ticket. The change callback keeps TestTypeName in step with the new value.
        /// </summary>
        public static readonly PropertyData TestTypeProperty = RegisterProperty(nameof(TestType), typeof(ETestTypes), () => ETestTypes.Ticket, (sender, args) => 
        {
            // Callbacks from any other sender type are ignored.
            var tvm = sender as TestControlViewModel;
            if (tvm == null)
                return;
            tvm.TestTypeName = tvm._typeNames[(ETestTypes)args.NewValue];
        });

        /// <summary>
        /// TestControlModelList property data.
        /// </summary>
        public static readonly PropertyData TestListProperty = RegisterProperty(nameof(TestList),
            typeof(FastObservableCollection<TestViewModel>), () => CatelEnvironment.IsInDesignMode
                ? (object)new FastObservableCollection<TestViewModel>()
                : new FastObservableCollection<TestViewModel>());

        /// <summary>
        /// IsStarted property data.
        /// </summary>
        public static readonly PropertyData IsStartedProperty = RegisterProperty(nameof(IsStarted), typeof(bool));

        /// <summary>
        /// Current user type
        /// </summary>
        public static readonly PropertyData CurrentUserTypeProperty = RegisterProperty(nameof(CurrentUserType), typeof(UserTypesEnum));
        /// <summary>
        /// TestTypeNameProperty
        /// </summary>
        public static readonly PropertyData TestTypeNameProperty = RegisterProperty(nameof(TestTypeName), typeof(string));
        
        /// <summary>
        /// Initializes a new instance of the <see cref="TestControlViewModel"/> class.
        /// Parameterless
        /// </summary>
        protected TestControlViewModel()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="TestControlViewModel"/> class.
        /// </summary>
        /// <param name="testControlModel">Test control model</param>
        /// <param name="instructorService">IInstructorService instance</param>
        /// <param name="examService">IExamService instance</param>
        /// <param name="msgWindowService">IMsgWindowService instance</param>
        /// <param name="visualizerService">IUIVisualizerService instance</param>
        /// <param name="progressFormService">IProgressFormService instance</param>
        /// <param name="localizationService">ILocalizationService instance</param>
        public TestControlViewModel(TestControlModel testControlModel, IInstructorService instructorService, IExamService examService, IMsgWindowService msgWindowService, IUIVisualizerService visualizerService, IProgressFormService progressFormService,
            ILocalizationService localizationService)
        {
            // In design mode the constructor stops here, so no services, type names or event
            // subscriptions exist for designer instances.
            if (CatelEnvironment.IsInDesignMode)
            {
                return;
            }

            _instructorService = instructorService;
            _examService = examService;
            _msgWindowService = msgWindowService;
            _visualizerService = visualizerService;
            _progressFormService = progressFormService;
            _localizationService = localizationService;

            // Resolved from the global service locator rather than injected. It must be set before
            // the weak-event subscription at the end of the constructor, which attaches to this
            // instance.
            TestSettingsViewModel = ServiceLocator.Default.ResolveType<TestSettingsBaseViewModel>();
            TestControlModel = testControlModel;
            // Read once at construction and not refreshed afterwards.
            CurrentUserType = _instructorService.GetCurrentUserType();

            // Each display name comes from localization, with the Russian text as the fallback
            // when the key is missing.
            _typeNames = new Dictionary<ETestTypes, string>()
            {
                { ETestTypes.Ticket ,     _localizationService.GetValueOrDefault("TestControl.MethodicsTest", "Тестирование по билетам" ) } ,
                { ETestTypes.ThemeBloks ,    _localizationService.GetValueOrDefault("TestControl.ThemesTest", "Тестирование по темам") },
                { ETestTypes.CustomTest ,    _localizationService.GetValueOrDefault("TestControl.CustomTest", "Мои тесты") },
                { ETestTypes.FirstLessone , _localizationService.GetValueOrDefault("TestControl.InnerExamTest", "Внутренний зачёт") }
            };

            // These are static events. Each handler below hands its work to the UI dispatcher
            // before touching TestList.
            NetExamClientManager.OnClientConnect += NetExamClientManagerOnClientConnect;
            NetExamClientManager.OnClientDisconnect += NetExamClientManagerOnClientDisconnect;
            NetExamClientManager.OnClientWhoIs += NetExamClientManager_OnClientWhoIs;
            NetExamClientManager.OnClientUpdate += NetExamClientManager_OnClientUpdate;
            NetExamClientManager.OnClientGetNewTicket += NetExamClientManager_OnClientGetNewTicket;

            // Weak subscription, so the settings view model holds no strong reference to this
            // instance. The static handler receives this instance as its first argument.
            WeakEventListener<TestControlViewModel, TestSettingsBaseViewModel, EventArgs>.SubscribeToWeakEvent(this, TestSettingsViewModel,
                nameof(TestSettingsViewModel.CommandExecuted),
                new WeakEventListener<TestControlViewModel, TestSettingsBaseViewModel, EventArgs>.OpenInstanceHandler(OnTestSettingsCommandExecuted));
        }

        public override string Title => "TestControlViewModel view model.";

        /// <summary>
        /// Gets the TestControlModel.
        /// </summary>
        [Model]
        public TestControlModel TestControlModel
        {
            // Marked as [Model], which lets Catel map properties tagged ViewModelToModel, such as
            // IsStarted, onto this object.
            get { return GetValue<TestControlModel>(TestControlModelProperty); }
            private set { SetValue(TestControlModelProperty, value); }
        }

        /// <summary>
        /// Gets ot sets the start lesson TestSettingsViewModel
        /// </summary>
        public TestSettingsBaseViewModel TestSettingsViewModel
        {
            // Backed by ExamSettingsViewModelBaseProperty, which is registered under the name
            // TestSettingsViewModel.
            get { return GetValue<TestSettingsBaseViewModel>(ExamSettingsViewModelBaseProperty); }
            set { SetValue(ExamSettingsViewModelBaseProperty, value); }
        }


        public ETestTypes TestType
        {
            get { return GetValue<ETestTypes>(TestTypeProperty); }
            set { SetValue(TestTypeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the lesson TestViewModel.
        /// </summary>
        public FastObservableCollection<TestViewModel> TestList
        {
            // Items are kept ordered by terminal number through CreateTestViewModel. Each item is
            // found by Name, which is compared with the client ID.
            get { return GetValue<FastObservableCollection<TestViewModel>>(TestListProperty); }
            set { SetValue(TestListProperty, value); }
        }

        /// <summary>
        /// Проведение занятия начато.
        /// </summary>
        [ViewModelToModel(nameof(TestControlModel))]
        public bool IsStarted
        {
            // Because of ViewModelToModel, this value is mirrored to the same-named property on
            // TestControlModel. It gates NetExamClientManagerOnClientConnect.
            get { return GetValue<bool>(IsStartedProperty); }
            set { SetValue(IsStartedProperty, value); }
        }

        public UserTypesEnum CurrentUserType
        {
            get { return GetValue<UserTypesEnum>(CurrentUserTypeProperty); }
            set { SetValue(CurrentUserTypeProperty, value); }
        }

        public string TestTypeName
        {
            // Written by the TestType change callback; it is not meant to be set independently.
            get { return GetValue<string>(TestTypeNameProperty); }
            set { SetValue(TestTypeNameProperty, value); }
        }

        private Command _studentDistributionCommand;

        /// <summary>
        /// Gets the StudentDistributionCommand command.
        /// </summary>
        public Command StudentDistributionCommand
            => _studentDistributionCommand ?? (_studentDistributionCommand =
                   new Command(StudentDistribution, CanStudentDistribution));

        /// <summary>
        /// Method to invoke when the StudentDistributionCommand command is executed.
        /// </summary>
        private void StudentDistribution()
        {
            // Eligible students are those not archived and not already bound to a disabled test
            // entry, sorted by name. Example: students A, B, C with B assigned to a test whose
            // IsEnabled is false gives A, C.
            Logger.Info("StudentDistribution()");
            var students = _studentViewModel.StudentCollection
                .Where(s => !s.IsArchive
                    && !TestList.Any(l => !l.IsEnabled &&
                        l.StudentViewModel is not null &&
                        l.StudentViewModel.Student.Id == s.Id))
                .OrderBy(s => s.Name).ToList();

            // Checked after the student query. An empty TestList shows the no-client message even
            // when students exist.
            if (!TestList.Any())
            {
                _msgWindowService.Show(MessageText.LessonNoActiveClient, "", MsgWindowType.Information);
                return;
            }

            // Reached only when tests exist but every student is archived or already placed.
            if (!students.Any())
            {
                _msgWindowService.Show(MessageText.LessonNoStudentDistrib, "", MsgWindowType.Information);
                return;
            }

            // Captured before the dialog so the later assignment uses the setting as it was when
            // the command ran.
            var individually = TestSettingsViewModel.IsIndividualTesting;

            // Необслуженные
            var freeLessons = TestList.Where(l => l.ClientViewModel.IsConnected && l.IsEnabled).ToList();
            // Returns the live count of enabled, connected tests each time the dialog calls it,
            // rather than a snapshot.
            StudentDistributionViewModel.TastCountCallbackHandler tastCountCallback = () =>
                TestList.Count(t => t.IsEnabled && t.ClientViewModel.IsConnected);
            StudentDistributionViewModel sdvm = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<StudentDistributionViewModel>(students, tastCountCallback);
            
            
            // ShowDialog returns bool?; only an explicit true proceeds, and a cancelled or closed
            // dialog does nothing.
            if (_visualizerService.ShowDialog(sdvm) == true)
            {
                var selectedStudents = sdvm.GetStudents().ToList();
                _progressFormService.ShowProgress(_localizationService.GetValueOrDefault("LessonControl.DistributionStudent", "Распределение курсантов. Подождите ..."));
                // Read on the UI thread before the task starts, alongside individually.
                var isRandomTicket = TestSettingsViewModel.IsRandomTicket;
                // The task only posts work back to the dispatcher, so the assignment loop itself
                // runs on the UI thread. The Invoke in finally is queued after that BeginInvoke at
                // the same default priority, so the progress form closes once the loop has run.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        DispatcherHelper.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            // The i-th selected student goes to the i-th free test. Example: 3
                            // selected and free tests T1..T5 gives T1, T2 and T3 one student each,
                            // and T4, T5 stay empty. The loop assumes no more students were
                            // selected than freeLessons holds.
                            for (var i = 0; i < selectedStudents.Count; i++)
                            {
                                // A per-iteration copy is taken because the lambdas below capture
                                // it. The for variable itself is shared across iterations.
                                var ii = i;
                                // The student is looked up by Id in that test's own StudentsList,
                                // not taken from the selection object.
                                freeLessons[i].StudentViewModel = freeLessons[i].StudentsList
                                    .FirstOrDefault(s => s.Student.Id == selectedStudents[ii].Id);
                                // Throws if that test's list has no entry for the selected
                                // student.
                                Argument.IsNotNull(() => freeLessons[ii].StudentViewModel);
                                // With random tickets and group testing, registration starts
                                // immediately. Otherwise it is left to the per-test view model.
                                if (isRandomTicket && !individually)
                                {
                                    freeLessons[i].ExecuteRegistration(false);
                                }
                            }
                        }));
                    }
                    finally
                    {
                        DispatcherHelper.CurrentDispatcher.Invoke(new Action(_progressFormService.CloseProgress));
                    }
                });
            }
        }

        /// <summary>
        /// Method to check whether the StudentDistributionCommand command can be executed.
        /// </summary>
        private bool CanStudentDistribution()
        {
            // The command is always enabled; the emptiness checks happen inside
            // StudentDistribution.
            return true;
        }

        private Command _endSessionCommand;

        /// <summary>
        /// Gets the EndSessionCommand command.
        /// </summary>
        public Command EndSessionCommand => _endSessionCommand ?? (_endSessionCommand = new Command(EndSession, CanEndSession));


        /// <summary>
        /// Always an empty string.
        /// </summary>
        public string ReexaminationString => "";

        /// <summary>
        /// Method to invoke when the EndSessionCommand command is executed.
        /// </summary>
        private void EndSession()
        {
            // Changes are saved before any check, so they persist even when the session is not
            // ended below.
            Logger.Info("Завершить сессию");
            _examService.SaveChanges();

            // Если есть свободные, то проверка на shift, иначе надо обязательно остановить все тестирования
            if (TestList.Any(l => !l.IsEnabled) && (Keyboard.Modifiers != ModifierKeys.Shift))
            {
                // A disabled test entry blocks ending the session unless Shift is held at the
                // moment the command runs.
                _msgWindowService.Show(MessageText.LessonIsActiveStudent, "", MsgWindowType.Information);
                return;
            }

            // без проверки на целостность документов!!!!!
            if (_msgWindowService.Show(MessageText.LessonStopQuestion, "", MsgWindowType.YesNo) == true)
            {
                // The list is copied first, because each closed test removes itself from TestList
                // through OnTestViewModelClosed.
                TestList.ToList().ForEach(l =>
                {
                    l.StopCommand.Execute();
                    // The close is not awaited. Removal through OnTestViewModelClosed happens
                    // later on the dispatcher, after the Clear below.
                    l.CloseViewModelAsync(true);
                });

                // Clearing IsStarted makes later client connections stop creating test entries.
                IsStarted = false;
                TestList.Clear();
                TestControlModel.ClearTests();
            }
        }

        /// <summary>
        /// Method to check whether the EndSessionCommand command can be executed.
        /// </summary>
        private bool CanEndSession() => true;


        /// <summary>
        /// Обработка команды TestSettingsViewModel
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnTestSettingsCommandExecuted(TestControlViewModel vm, object sender, EventArgs e)
        {
            // Приводим выполненную команду к известному типу CommandExecutedEventArgs
            if (!(e is CommandExecutedEventArgs args))
                return;

            // Every command of the settings view model arrives here, not only StartTestCommand.
            Logger.Debug($"OnTestSettingsCommandExecuted {args.Command}");

            // Если есть ошибки валидации, выводим их, и команду помечаем как не выполненную.
            if (vm.TestSettingsViewModel.GetValidationContext().HasErrors)
            {
                // Only the first validation error is shown, and nothing else in this method runs.
                IValidationResult error = vm.TestSettingsViewModel.GetValidationContext().GetErrors().First();
                vm._msgWindowService.Show(error.Message, "", MsgWindowType.Information);
                return;
            }

            // With a selected group, the student model is built for that group's Id; otherwise the
            // parameterless form is used.
            vm._studentViewModel = vm.TestSettingsViewModel.SelectedGroup != null
                ? TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<StudentControlModel>(vm.TestSettingsViewModel.SelectedGroup.Id)
                : TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<StudentControlModel>();

            
            Argument.IsNotNull(() => vm._studentViewModel);
            // Если была выполнена команда StartTest, нужно зарегистрировать занятие.
            if (ReferenceEquals(args.Command, vm.TestSettingsViewModel.StartTestCommand))
            {
                // The procedure enum is stored as its int value. A null TestTimeout becomes 0, and
                // Dt is local time.
                var exam = new Exam()
                {
                    Id = Guid.NewGuid(),
                    InstructorId = vm._instructorService.GetCurrentUser().Id,
                    Metodik = (int)vm.TestSettingsViewModel.GetTestProcedure(),
                    Dt = DateTime.Now,
                    TimeLimitInMinutes = vm.TestSettingsViewModel.TestTimeout ?? 0,
                    ErrorCount = vm.TestSettingsViewModel.AcceptedErrors
                };

                // The exam is added to the service and made current before IsStarted is set.
                // Entries built by the ForEach below can then see CurrentExam.
                vm._examService.AddExam(exam);
                vm.TestControlModel.CurrentExam = exam;
                vm.IsStarted = true;
                // Assigning TestType also updates TestTypeName through the property callback.
                vm.TestType = vm.TestSettingsViewModel.SelectedTestingType.Type;
                // Clients already known to the manager get entries now, because the connect
                // handler ignored them while IsStarted was false.
                NetExamClientManager.Clients.ForEach(client => UpdateTestViewModel(vm, client));
            }
        }

        /// <summary>
        /// Connections during shutdown, or before a session has started, are ignored.
        /// </summary>
        private void NetExamClientManagerOnClientConnect(NetExamClient client)
        {
            Logger.Debug("NetExamClientManagerOnClientConnect " + client.ID);
            if (ServiceManager.IsClosing)
            {
                return;
            }
            
            if (!IsStarted)
            {
                return;
            }
            // Queued with BeginInvoke, so TestList is changed only on the UI thread.
            DispatcherHelper.CurrentDispatcher.BeginInvoke(new Action(() => UpdateTestViewModel(this, client)));
        }

        /// <summary>
        /// A client that reconnects reuses its existing entry, because lookup is by Name equal to
        /// the client ID.
        /// </summary>
        private static void UpdateTestViewModel(TestControlViewModel vm, NetExamClient client)
        {
            var testView = vm.TestList.FirstOrDefault(t => t.Name == client.ID);
            if (testView is null)
            {
                // CreateTestModel adds the model, and CreateTestViewModel inserts the view model.
                // The second lookup then confirms the entry now exists.
                vm.CreateTestViewModel(vm.TestControlModel.CreateTestModel(client.ID));
                testView = vm.TestList.FirstOrDefault(t => t.Name == client.ID);
                Argument.IsNotNull(() => testView);
            }
            testView?.OnClientConnected(client);
        }


        // Добавляет новыый TestViewModel во view model занятия.
        private void CreateTestViewModel(TestModel tm)
        {
            Logger.Debug("CreateTestViewModel " + tm.ClientModel.ID);
            // Each test view model gets client-specific settings derived from this test model,
            // plus the shared student model.
            var vm = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<TestViewModel>(tm, TestSettingsViewModel.CreateClientTestSettings(tm), _studentViewModel);

            // пересортируем, если добавился компьютер с более нижним номером
            var index = 0;
            // The list is scanned from the end, and the new entry goes right after the last one
            // with a lower terminal number. Example: [1,3,5] plus 4 stops at 3 and gives index 2,
            // so [1,3,4,5]. A new 0 gives index 0. A duplicate 3 goes before the existing 3.
            for (var i = TestList.Count - 1; i >= 0; i--)
            {
                if (TestList[i].ClientViewModel.TerminalNum < vm.ClientViewModel.TerminalNum)
                {
                    index = i + 1;
                    break;
                }
            }
            TestList.Insert(index, vm);

            // Регистрируем viewmodel
            ((IRelationalViewModel)this).RegisterChildViewModel(vm);
            // Unsubscribed again in OnTestViewModelClosed.
            vm.ClosedAsync += OnTestViewModelClosed;
        }


        // Обрабатывает событие закрытия дочернего TestViewModel.
        private Task OnTestViewModelClosed(object sender, EventArgs e)
        {
            // The sender is cast, unsubscribed and removed on the dispatcher. Both TestList and
            // the model drop the test.
            return Task.Factory.StartNew(() =>
                DispatcherHelper.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    TestViewModel tvm = (TestViewModel)sender;
                    tvm.ClosedAsync -= OnTestViewModelClosed;
                    TestList.Remove(tvm);
                    TestControlModel.RemoveTest(tvm.TestModel);
                }))
            );
        }

        /// <summary>
        /// A disconnect does not remove the entry; it only notifies it. Unlike connect, this is not
        /// gated by IsStarted.
        /// </summary>
        private void NetExamClientManagerOnClientDisconnect(NetExamClient client)
        {
            Logger.Debug("NetExamClientManagerOnClientDisconnect " + client.ID);
            if (ServiceManager.IsClosing)
            {
                return;
            }

            DispatcherHelper.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                var testViewModel = TestList.FirstOrDefault(t => t.Name == client.ID);
                testViewModel?.OnClientDisconnected(client);
            }));
        }


        private void NetExamClientManager_OnClientWhoIs(ClientInfo clientInfo)
        {
            Logger.Debug("NetExamClientManager_OnClientWhoIs " + clientInfo.ID);
            DispatcherHelper.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                var testview = TestList.FirstOrDefault(l => l.Name == clientInfo.ID);
                if (testview is not null)
                {
                    // IsOk drives IsEnabled. That value decides free slots in StudentDistribution
                    // and the busy check in EndSession.
                    testview.IsEnabled = clientInfo.IsOk;
                }
            }));
        }

        /// <summary>
        /// Public unlike the other handlers. The current client object is fetched from the manager
        /// by ID rather than passed in.
        /// </summary>
        public void NetExamClientManager_OnClientUpdate(string clientId)
        {
            Logger.Debug("NetExamClientManager_OnClientUpdate " + clientId);
            DispatcherHelper.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                // Guards against an update arriving when no list is set.
                if (TestList == null)
                    return;

                var testView = TestList.FirstOrDefault(l => l.Name == clientId);

                if (testView is null)
                    return;

                var client = NetExamClientManager.GetClient(clientId);

                testView.OnClientUpdate(client);
            }));
        }

        private void NetExamClientManager_OnClientGetNewTicket(NetExamClient client)
        {
            Logger.Debug("NetExamClientManager_OnClientGetNewTicket " + client.ID);
            // Uses synchronous Invoke, unlike the other handlers, so the raising thread waits
            // until registration has been attempted.
            DispatcherHelper.CurrentDispatcher.Invoke(new Action(() =>
            {
                var testview = TestList.FirstOrDefault(l => l.Name == client.ID);
                // Registration is attempted only for a matching entry whose client is still marked
                // connected.
                if (testview is not null && testview.ClientViewModel.IsConnected)
                {
                    try
                    {
                        testview.ExecuteRegistration(false);
                    }
                    catch (NullReferenceException)
                    {
                    }
                }
            }));
        }


    }


    public class DesignTimeTestControlModel : TestControlModel
    {
        /// <summary>
        /// Adds nothing to TestControlModel; it exists for design-time use.
        /// </summary>
        public DesignTimeTestControlModel()
        {
        }
    }

    /// <summary>
    /// Design-time data for a TestControlViewModel.
    /// </summary>
    public class DesignTimeTestControlViewModel : TestControlViewModel
    {
        /// <summary>
        /// Uses the protected parameterless constructor, so no services, type names or event
        /// subscriptions exist. IsStarted is set so the designer shows the started state.
        /// </summary>
        public DesignTimeTestControlViewModel()
        {
            IsStarted = true;
        }
    }
}
