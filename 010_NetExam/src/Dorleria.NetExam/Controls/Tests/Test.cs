/*
 * Acts as the bindable model for one remote testing workstation, keyed by _id. It looks up the
 * live NetExamClient from NetExamClientManager on every access and never holds it. The constructor
 * subscribes to manager connect/disconnect and broadcast status events, and loads the current
 * group's students into static state shared by every instance. ExecuteRegistration builds a
 * ClientInfo and a ticket factory and sends them to the client for approval. The client's status
 * changes then start and stop a one-second countdown that pushes the remaining time back to the
 * client. Save stores the result through IExamService and, in net mode, posts JSON to the central
 * server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Media;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.WMI;
using Dorleria.Toolkit.WPF.Extensions;
using Dorleria.Toolkit.WPF.Localization;
using NetExamService;
using NLog;
using ReportsWebServer.SharedDTO;
using SharedNetExam;
using SharedNetExam.WCF;
using Newtonsoft.Json;
using MsgWindow = Dorleria.NetExam.Common.MsgWindow;
using SystemTask = System.Threading.Tasks.Task;
using Timer = System.Timers.Timer;
using Dorleria.NetExam.Settings;
using Dorleria.NetExam.Class;

namespace Dorleria.NetExam.Controls.Tests
{
    /// <summary>
    /// Implements ISyncronizable through SyncRoot. Most getters re-resolve Client, so any member
    /// may see null once the client has left the manager.
    /// </summary>
    public class Test : NotifyableObject, ISyncronizable
    {
        /// <summary>
        /// Is set while an UpdateTimeout call to the client is in flight and reset in that call's
        /// finally block. Wait(0) only polls it and never blocks.
        /// </summary>
        private readonly ManualResetEventSlim _clientTimeoutUpdatingFlag = new ManualResetEventSlim(false);
        private static readonly ILogger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Guards the CurrentExam setter and the snapshot taken in Save, and is exposed through
        /// SyncRoot.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Records when the last timeout push to the client finished. UpdateClientTimer compares it
        /// with a 30 second window, and Client_ResetTimeoutRequest sets it to MinValue to put it
        /// far outside that window.
        /// </summary>
        private DateTime _lastCliUpDateTime = DateTime.Now;
        private readonly string _id;
        private readonly IExamStudentService _examStudentService;
        private readonly IStudentService _studentService;
        private readonly IInstructorService _instructorService;
        private readonly ITicketCategoryService _ticketCategoryService;
        private readonly ITicketService _ticketService;
        private readonly IExamService _examService;
        private readonly IGroupService _groupService;
        private readonly IStudentCategoryService _studentCategoryService;
        private readonly IQuestionCategoryService _questionCategoryService;
        private readonly IRestService _restService;
        private readonly LambdaCommand _turnoffClientPCCommand;
        /// <summary>
        /// Static, so every Test instance filters the same list. Whichever instance last ran
        /// update_studentList decides what every StudentsList getter starts from.
        /// </summary>
        private static List<Student> _studentList;
        /// <summary>
        /// Remaining bonus time. The getter zeroes it whenever no client is registered under _id.
        /// </summary>
        private TimeSpan _bonusTimeOut = TimeSpan.Zero;
        private bool _canInterrupt;
        private bool _clientIsAccessable = true;
        private Exam _currentExam;
        /// <summary>
        /// Set to true when this side stops or shuts the client down. It is cleared when the client
        /// next reports Registration.
        /// </summary>
        private bool _initiatorServer;
        private bool _isEnabled;
        /// <summary>
        /// Remaining main test time. Like the bonus value, the getter zeroes it when there is no
        /// client.
        /// </summary>
        private TimeSpan _timeOut = TimeSpan.Zero;
        /// <summary>
        /// In minutes. Used for the method procedures, as the reset value in ResetTimeOuts, and as
        /// the fallback when reading the settings box throws.
        /// </summary>
        private const int DefaultTimeOut = 20;
        /// <summary>
        /// In minutes, multiplied by the number of bonus blocks. ShutdownPC also passes it as
        /// seconds to BanPC.
        /// </summary>
        private const int DefaultBonusTimeOut = 5;

        private bool _isOk;
        private bool _isSaved;
        private string _reexaminationString;
        private Timer _timer;
        private Stopwatch _watch;
        private bool _useRandomTicket;
        private bool _useIndividuallyTest;
        private bool _ticketRequestVisible;
        public enum ETestMode
        {
            EMethod,
            ETheme,
            ECustom,
        };
        private ETestMode _testMode;
        private QuestionCategory _category;
        private Ticket _ticket;
        /// <summary>
        /// Kept so that StopTimeOut can detach exactly the delegate that StartTimer attached.
        /// </summary>
        private ElapsedEventHandler _timerElapsedHandler;
        private Student _student;

        /// <summary>
        /// The id names the client slot in NetExamClientManager, and every Client lookup depends on
        /// it. The services are stored for registration, ticket generation, saving and reporting.
        /// </summary>
        public Test(string id,
            IExamStudentService examStudentService,
            IStudentService studentService,
            IInstructorService instructorService,
            ITicketCategoryService ticketCategoryService,
            ITicketService ticketService,
            IExamService examService,
            IGroupService groupService,
            IStudentCategoryService studentCategoryService,
            IQuestionCategoryService questionCategoryService,
            IRestService restService)
        {
            _id = id;
            _examStudentService = examStudentService;
            _studentService = studentService;
            _instructorService = instructorService;
            _ticketCategoryService = ticketCategoryService;
            _ticketService = ticketService;
            _examService = examService;
            _groupService = groupService;
            _studentCategoryService = studentCategoryService;
            _questionCategoryService = questionCategoryService;
            _restService = restService;
            // Goes through the Student setter, so the change is logged and IsOk is notified.
            Student = null;
            IsEnabled = true;
            // A starting value. SetTeacherRelatedData passes ErrorCount to the client only for
            // individual theme or selected-ticket tests.
            ErrorCount = -1;
            // The command runs ShutdownRemotePC and is enabled only while CanTurnClientOff is
            // true.
            _turnoffClientPCCommand = new LambdaCommand(ShutdownRemotePC, () => CanTurnClientOff);

            // Manager events fire for every client. Each handler below filters on _id or on the
            // shared PC identifier.
            NetExamClientManager.OnClientConnect += NetExamClientManagerOnClientConnect;
            NetExamClientManager.OnClientDisconnect += NetExamClientManagerOnClientDisconnect;
            NetExamClient.BroadcastClientTestingStatusChanged += NetExamClient_BroadcastClientTestingStatusChanged;

            // These are static events, so every live instance receives them. The handlers decide
            // whether the change concerns them.
            GroupCacheUpdated += Test_GroupCacheUpdated;
            GroupUpdated += Test_GroupUpdated;

            _groupService.GroupChanged += OnGroupChanged;

            // Fills the static student list and cache from the group that is current when the
            // instance is created.
            update_studentList(_groupService.GetCurrentGroup());
        }


        /// <summary>
        /// Raised by ClearCache with the group id as sender. Test_GroupCacheUpdated casts the
        /// sender to Guid, so any other raiser must pass a Guid as well.
        /// </summary>
        private static event EventHandler GroupCacheUpdated;

        /// <summary>
        /// Raised by OnGroupChanged and ClearCache so that every instance refreshes its
        /// StudentsList binding.
        /// </summary>
        private static event EventHandler GroupUpdated;

        private void Test_GroupUpdated(object sender, EventArgs e)
        {
            OnPropertyChanged(() => StudentsList);
        }

        public TimeSpan StartTimeout { get; set; }

        /// <summary>
        /// Negative values are stored as zero, so setting -3 seconds stores TimeSpan.Zero. Reading
        /// the value while no client exists also zeroes the backing field without raising a
        /// notification.
        /// </summary>
        public TimeSpan TimeOut
        {
            get
            {
                if (Client == null)
                {
                    _timeOut = TimeSpan.Zero;
                }
                return _timeOut;
            }
            set
            {
                TimeSpan timeOut = value < TimeSpan.Zero ? TimeSpan.Zero : value;

                UpdateProperty(() => TimeOut, ref _timeOut, timeOut);
            }
        }

        public int ErrorCount { get; set; }

        /// <summary>
        /// Same clamping and no-client reset as TimeOut, applied to the bonus countdown.
        /// </summary>
        public TimeSpan BonusTimeOut
        {
            get
            {
                if (Client == null)
                {
                    _bonusTimeOut = TimeSpan.Zero;
                }
                return _bonusTimeOut;
            }
            set
            {
                TimeSpan bonusTimeOut = value < TimeSpan.Zero ? TimeSpan.Zero : value;

                UpdateProperty(() => BonusTimeOut, ref _bonusTimeOut, bonusTimeOut);
            }
        }

        /// <summary>
        /// UpdateClientTimer sets this to true before pushing the timeout to the client. A 2 second
        /// DispatcherTimer sets it to false if the call has not returned by then. The setter also
        /// refreshes the status text, the image and the visibility of the turn-off button.
        /// </summary>
        public bool ClientIsAccessable
        {
            get { return _clientIsAccessable; }
            private set
            {
                UpdateProperty(() => ClientIsAccessable, ref _clientIsAccessable, value,
                    () =>
                    {
                        OnPropertyChanged(() => TestingStatusString);
                        OnPropertyChanged(() => ImageStatus);
                        OnPropertyChanged(() => IsTurnClientOffVisible);
                    });
            }
        }

        public bool CanInterrupt
        {
            get { return _canInterrupt; }
            set { UpdateProperty(() => CanInterrupt, ref _canInterrupt, value); }
        }

        /// <summary>
        /// Resolved from the manager on each read and may be null. The Return and Do helpers used
        /// elsewhere handle the null case.
        /// </summary>
        public NetExamClient Client
        {
            get { return NetExamClientManager.GetClient(_id); }
        }

        public string Name
        {
            get { return _id; }
        }

        /// <summary>
        /// Reading this has side effects. When the client is missing or not opened, it stops the
        /// countdown, resets both timeouts, marks the client inaccessible, and clears the client's
        /// ticket, blocks and bonus ticket. It then re-enables the slot. Bindings and guards that
        /// read IsConnected can therefore reset a running slot.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                NetExamClient client = Client;
                bool clientIsOpened = client.Return(x => x.IsOpened, false);
                if (!clientIsOpened)
                {
                    StopTimeOut();
                    ResetTimeOuts();
                    ClientIsAccessable = false;
                    if (client != null)
                    {
                        s_logger.Info("IsConnected[{0}]: client.Ticket = null", _id);
                        client.Ticket = null;
                        client.Blocks = new List<int>();
                        client.TicketBonus = null;
                        IsEnabled = true;
                    }
                }
                else
                {
                    ClientIsAccessable = true;
                }
                return clientIsOpened;
            }
        }

        public ICommand TurnoffClientPCCommand
        {
            get { return _turnoffClientPCCommand; }
        }

        /// <summary>
        /// True only when the client reports a PC identifier different from this machine's, so the
        /// local PC is never offered for shutdown. A null client yields false.
        /// </summary>
        public bool IsTurnClientOffVisible
        {
            get
            {
                string uid = MachineInfo.GetPCUniqueID();
                return Client.Return(x => x.UniquePCIndentifier != uid, false);
            }
        }

        /// <summary>
        /// Needs the slot to be enabled, the client to be remote, and no client on the same PC
        /// identifier to be interacting. For example, with two clients on one PC, a test running on
        /// either one blocks the shutdown of both.
        /// </summary>
        public bool CanTurnClientOff
        {
            get
            {
                NetExamClient cli = Client;
                if (cli == null)
                {
                    return false;
                }
                return IsEnabled && IsTurnClientOffVisible &&
                       NetExamClientManager.Clients.Where(x => x.UniquePCIndentifier == cli.UniquePCIndentifier)
                           .All(x => !x.IsInteracting);
            }
        }

        /// <summary>
        /// Reads IsConnected first, so its reset side effects run here too. Statuses without a
        /// case, such as Interrupted, return null and show no image.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage ImageStatus
        {
            get
            {
                if (!IsConnected || Client == null || !ClientIsAccessable)
                {
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri("/NetExam;component/Pics/rmk_off.png",
                        UriKind.Relative));
                }

                switch (Client.ClientTestingStatus)
                {
                    case ClientTestingStatus.Registration:
                        return new System.Windows.Media.Imaging.BitmapImage(new Uri("/NetExam;component/Pics/rmk_on.png",
                            UriKind.Relative));
                    case ClientTestingStatus.ProcessingTicket:
                    case ClientTestingStatus.ProcessingTicketBonus:
                        return new System.Windows.Media.Imaging.BitmapImage(new Uri(
                            "/NetExam;component/Pics/rmk_exam.png",
                            UriKind.Relative));
                    case ClientTestingStatus.Success:
                        return new System.Windows.Media.Imaging.BitmapImage(new Uri(
                            "/NetExam;component/Pics/rmk_right.png",
                            UriKind.Relative));
                    case ClientTestingStatus.Fail:
                        return new System.Windows.Media.Imaging.BitmapImage(new Uri(
                            "/NetExam;component/Pics/rmk_wrong.png",
                            UriKind.Relative));
                    case ClientTestingStatus.ViewInfo:
                    case ClientTestingStatus.WaitItIsYou:
                        return new System.Windows.Media.Imaging.BitmapImage(new Uri(
                            "/NetExam;component/Pics/rmk_wait.png",
                            UriKind.Relative));
                }

                return null;
            }
        }

        /// <summary>
        /// Same ordering as ImageStatus. The default branch covers Registration and any status not
        /// listed.
        /// </summary>
        public string TestingStatusString
        {
            get
            {
                if (!IsConnected)
                {
                    return LocalizationService.Instance.GetValueOrDefault("Lesson.NoConnection", "Нет соединения");
                }

                if (!ClientIsAccessable)
                    return LocalizationService.Instance.GetValueOrDefault("Lesson.RecoverConnection",
                        "Восстановление соединения");

                switch (Client.ClientTestingStatus)
                {
                    case ClientTestingStatus.Fail:
                        return LocalizationService.Instance.GetValueOrDefault("Lesson.Fail", "Оценка: не сдал");
                    case ClientTestingStatus.ProcessingTicket:
                        return LocalizationService.Instance.GetValueOrDefault("Lesson.ProcessingTicket", "Тестирование");
                    case ClientTestingStatus.ProcessingTicketBonus:
                        return LocalizationService.Instance.GetValueOrDefault("Lesson.ProcessingTicketBonus",
                            "Тестирование: доп. вопросы");
                    case ClientTestingStatus.Success:
                        return LocalizationService.Instance.GetValueOrDefault("Lesson.Success", "Оценка: cдал");
                    case ClientTestingStatus.ViewInfo:
                        return LocalizationService.Instance.GetValueOrDefault("Lesson.ViewInfo",
                            "Ознакомление с инструкцией");
                    case ClientTestingStatus.WaitItIsYou:
                        return LocalizationService.Instance.GetValueOrDefault("Lesson.WaitItIsYou", "Подтверждение данных");
                    default:
                        return LocalizationService.Instance.GetValueOrDefault("Lesson.Default", "Готов к работе");
                }
            }
        }

        /// <summary>
        /// When a different object is assigned, _isOk always ends up false. The second check is
        /// true whenever the first branch is reached. The IsOk setter's re-enable step is skipped
        /// because the backing field is written directly. Student is notified even when the value
        /// did not change.
        /// </summary>
        public Student Student
        {
            get { return _student; }
            set
            {
                if (value != _student)
                {
                    if (_student != null && value != null && _isOk)
                    {
                        _isOk = _student.Id == value.Id;
                    }
                    if (_student != value)
                    {
                        _isOk = false;
                    }
                    s_logger.Trace("NetExamClient[{0}]: Student old: {1}; new: {2}; IsOK: {3} ", _id,
                        _student.Return(x => x.Id, default(Guid)), value.Return(x => x.Id, default(Guid)), IsOk);
                    OnPropertyChanged(() => IsOk);
                    _student = value;
                }

                OnPropertyChanged(() => Student);
            }
        }

        /// <summary>
        /// The lock keeps Save's snapshot from seeing a half-changed exam. OnExamChanged then
        /// refreshes every state binding.
        /// </summary>
        public Exam CurrentExam
        {
            get { return _currentExam; }
            set
            {
                lock (_syncRoot)
                {
                    UpdateProperty(() => CurrentExam, ref _currentExam, value, OnExamChanged);
                }
            }
        }

        /// <summary>
        /// Builds the choosable students for this slot. The slot's own student is always kept. A
        /// student already taken by another disabled slot is dropped. When the test is not
        /// individual and a Ticket is chosen, only students whose ticket category matches the
        /// ticket's are kept. If a QuestionCategory is set without individual mode, it must appear
        /// among the student category's question categories. The result is sorted by name.
        /// </summary>
        public List<Student> StudentsList
        {
            get
            {
                using (new PerformanceCheck(x => s_logger.Trace("NetExamClient[{0}]: Getting students took ", _id)))
                {
                    // A deferred query, so TestObjects is scanned again for every student the
                    // filter tests.
                    var lessons = TestControl.Current.TestObjects.Where(l => !l.IsEnabled && l.Student != null)
                        .Select(l => new {l.Name, Student_id = l.Student.Id});

                    Guid sid = _student.Return(x => x.Id, default(Guid));
                    return _studentList.Where(s =>
                    {
                        if (s.Id != sid)
                        {
                            if (!lessons.Any(l => l.Student_id == s.Id && Name != l.Name))
                            {
                                if (!UseIndividuallyTest && Ticket != null)
                                {
                                    if (Ticket == null || Ticket.CategoryId !=
                                        _ticketCategoryService.GetTicketCategoryGuidByStudentCategory(s))
                                        return false;
                                }
                                return (UseIndividuallyTest || QuestionCategory == null) || (QuestionCategory != null &&
                                                                                             _questionCategoryService
                                                                                                 .GetQuestionCategoriesByStudentCategory(
                                                                                                     s.CategoryType)
                                                                                                 .Select(
                                                                                                     c =>
                                                                                                         c.Id)
                                                                                                 .Contains(
                                                                                                     QuestionCategory
                                                                                                         .Id));
                            }

                            return false;
                        }

                        return true;
                    }).OrderBy(s => s.Name).ToList();
                }
            }
        }

        /// <summary>
        /// False while a test is registered or running on the client. Setting it to true also hides
        /// the ticket request indicator.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            private set
            {
                UpdateProperty(() => IsEnabled, ref _isEnabled, value, () =>
                {
                    OnPropertyChanged(() => CanTurnClientOff);
                    if (value)
                        TicketRequestVisible = false;
                });
            }
        }

        /// <summary>
        /// Raises no notification. Clearing it forces the slot back to enabled.
        /// </summary>
        public bool IsOk
        {
            get { return _isOk; }
            set
            {
                _isOk = value;
                if (!_isOk)
                {
                    IsEnabled = true;
                }
            }
        }

        public bool IsSaved
        {
            get { return _isSaved; }
            private set { UpdateProperty(() => IsSaved, ref _isSaved, value); }
        }

        /// <summary>
        /// Returns null for the Instructor control type. Otherwise the label is computed once and
        /// cached until the student or the exam is missing. ExecuteRegistration resets it to empty
        /// so the next read recomputes it.
        /// </summary>
        public string ReexaminationString
        {
            get
            {
                if (TestControl.Current.LessonControlType == LessonControlType.Instructor)
                {
                    return null;
                }
                if (Student == null || TestControl.Current.CurrentExam == null)
                {
                    _reexaminationString = null;

                }
                else if (string.IsNullOrWhiteSpace(_reexaminationString))
                {
                    _reexaminationString = IsReexamination(TestControl.Current.CurrentExam, Student)
                        ? LocalizationService.Instance.GetValueOrDefault("Lesson.Second", "Повторно")
                        : LocalizationService.Instance.GetValueOrDefault("Lesson.First", "Первично");
                }

                return _reexaminationString;
            }
        }

        public object SyncRoot
        {
            get { return _syncRoot; }
        }

        public bool UseRandomTicket
        {
            get { return _useRandomTicket; }
            set { UpdateProperty(() => UseRandomTicket, ref _useRandomTicket, value); }
        }

        public bool UseIndividuallyTest
        {
            get { return _useIndividuallyTest; }
            set { UpdateProperty(() => UseIndividuallyTest, ref _useIndividuallyTest, value); }
        }

        public ETestMode TestMode
        {
            get { return _testMode; }
            set { UpdateProperty(() => TestMode, ref _testMode, value); }
        }

        /// <summary>
        /// TestingName depends on this value in theme mode, so it is notified as well.
        /// </summary>
        public QuestionCategory QuestionCategory
        {
            get { return _category; }
            set
            {
                UpdateProperty(() => QuestionCategory, ref _category, value);
                OnPropertyChanged(() => TestingName);
            }
        }

        /// <summary>
        /// The EMethod mode has no name and returns null, like a missing category or ticket.
        /// </summary>
        public string TestingName
        {
            get
            {
                switch (TestMode)
                {
                    case ETestMode.ETheme:
                        {
                            if (QuestionCategory == null)
                                return null;
                            return QuestionCategory.Name;
                        }
                    case ETestMode.ECustom:
                        {
                            if (Ticket == null)
                                return null;
                            return Ticket.Name;
                        }
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// The StudentsList filter compares student categories against the ticket's category, so
        /// the list is refreshed on every assignment.
        /// </summary>
        public Ticket Ticket
        {
            get { return _ticket; }
            set
            {
                s_logger.Trace(
                    $"NetExamClient[{_id}]: Ticket value is {(value == null ? "---" : value.Id.ToString())}");
                UpdateProperty(() => Ticket, ref _ticket, value);
                OnPropertyChanged(() => StudentsList);
                OnPropertyChanged(() => TestingName);
            }
        }

        /// <summary>
        /// Raised by the client. The bonus time becomes 5 minutes per block, and a missing client
        /// or block list counts as one block. For example, 3 blocks give 15 minutes. Any exception
        /// falls back to 5 minutes.
        /// </summary>
        private void Client_ResetTimeoutRequest(object sender, EventArgs e)
        {
            try
            {
                BonusTimeOut = TimeSpan.FromMinutes(Client.With(x => x.Blocks).Return(x => x.Count, 1) * DefaultBonusTimeOut);
            }
            catch
            {
                BonusTimeOut = TimeSpan.FromMinutes(DefaultBonusTimeOut);
            }

            // GetDefaultTimeOut may read a WPF text box, which must be done on the UI dispatcher.
            // Any failure falls back to 20 minutes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    TimeOut = GetDefaultTimeOut(TestControl.Current.TestProcedure);
                }
                catch
                {
                    TimeOut = TimeSpan.FromMinutes(DefaultTimeOut);
                }
            });
            // Forces the 30 second window in UpdateClientTimer to be exceeded. The push below
            // therefore goes out only if no other update is in flight.
            _lastCliUpDateTime = DateTime.MinValue;
            UpdateClientTimer(TimeOut);
        }

        /// <summary>
        /// The sender carries the id of the group whose cache was cleared. Only instances whose
        /// current group matches reload the list.
        /// </summary>
        private void Test_GroupCacheUpdated(object sender, EventArgs e)
        {
            var gid = (Guid)sender;

            if (_groupService.GetCurrentGroupId() == gid)
            {
                update_studentList(_groupService.GetCurrentGroup());

                OnPropertyChanged(() => StudentsList);
            }
        }

        /// <summary>
        /// Pairs with Unregister. Only a registered instance reacts to its client's status changes
        /// and runs the countdown logic.
        /// </summary>
        public void Register()
        {
            Client.Do(x => { x.OnClientTestingStatusChanged += Client_OnClientTestingStatusChanged; });
            ClientIsAccessable = true;
        }

        /// <summary>
        /// Reloads the shared list for the new group, then tells every instance to refresh its
        /// binding through the static GroupUpdated event.
        /// </summary>
        private void OnGroupChanged(object sender, Group group)
        {
            update_studentList(group);
            GroupUpdated.InvokeSafe(null, EventArgs.Empty);
        }

        /// <summary>
        /// Clears the student and re-enables the slot before detaching, so the UI shows a free
        /// slot.
        /// </summary>
        public void Unregister()
        {
            Student = null;
            IsEnabled = true;
            UpdateState();
            Client.Do(x => { x.OnClientTestingStatusChanged -= Client_OnClientTestingStatusChanged; });
        }

        private void StartTimeOut()
        {
            s_logger.Debug("NetExamClient[{0}] {1}", _id, "StartTimeOut");
            // The setter and getter lambdas make StartTimer count down TimeOut.
            StartTimer(timeOut => { TimeOut = timeOut; }, () => TimeOut);
        }

        private void StartBonusTimeOut()
        {
            s_logger.Debug("NetExamClient[{0}] {1}", _id, "StartBonusTimeOut");
            // Client.Blocks must be non-null here. For example, 2 blocks give 10 minutes.
            BonusTimeOut = TimeSpan.FromMinutes(Client.Blocks.Count * DefaultBonusTimeOut);
            StartTimer(timeOut => { BonusTimeOut = timeOut; }, () => BonusTimeOut);
        }

        /// <summary>
        /// Runs at most one countdown at a time. A second call while a timer exists only logs a
        /// warning, so callers must call StopTimeOut first. The initial value is pushed to the
        /// client at once. A one-second Timer and a Stopwatch then measure the real time between
        /// ticks.
        /// </summary>
        private void StartTimer(Action<TimeSpan> timeOutSetter, Func<TimeSpan> timeOutGetter)
        {
            if (_timer != null)
            {
                s_logger.Warn("NetExamClient[{0}] {1}  timer != null", _id, "StartTimer");
                return;
            }

            TimeSpan timeOut = timeOutGetter();
            UpdateClientTimer(timeOut);

            _timer = new Timer(1000);
            _watch = new Stopwatch();

            _timerElapsedHandler = (s, e) => TimerElapsedHandler(s, e, timeOutSetter, timeOutGetter);
            _timer.Elapsed += _timerElapsedHandler;

            _timer.Enabled = true;

            _watch.Start();
        }

        /// <summary>
        /// Each tick subtracts the Stopwatch's elapsed time since the previous tick and restarts
        /// the watch, so a late tick does not lose time. For example, 20:00 minus 1.003 s gives
        /// 19:58.997. When the remaining value is zero or less, the timer is disabled but kept.
        /// StopTimeOut disposes of it.
        /// </summary>
        private void TimerElapsedHandler(object s, ElapsedEventArgs e, Action<TimeSpan> timeOutSetter,
            Func<TimeSpan> timeOutGetter)
        {
            s_logger.Trace("NetExamClient[{0}] {1}", _id, "TimerElapsedHandler");
            var timer = s as Timer;
            if (timer == null)
            {
                return;
            }

            Dispatcher.CurrentDispatcher.Invoke(() =>
            {
                s_logger.Trace("NetExamClient[{0}] {1} dispatcher invoke", _id, "TimerElapsedHandler");
                var currentTimeOut = timeOutGetter();

                if (currentTimeOut <= TimeSpan.Zero)
                {
                    timer.Enabled = false;
                    currentTimeOut = TimeSpan.Zero;
                }
                else
                {
                    currentTimeOut = currentTimeOut.Subtract(_watch.Elapsed);
                    s_logger.Trace("NetExamClient[{0}] {1} {2} = {3}", _id, "TimerElapsedHandler", "currentTimeOut", currentTimeOut);
                    _watch.Restart();
                }

                timeOutSetter(currentTimeOut);
                UpdateClientTimer(currentTimeOut);
            });
        }

        /// <summary>
        /// A push goes out when no update is in flight, or when one is in flight but the last
        /// update finished less than 30 seconds ago. The remote call runs on a background task. A
        /// timeout or communication failure unregisters the client. The finally block always stamps
        /// the time and clears the in-flight flag.
        /// </summary>
        private void UpdateClientTimer(TimeSpan timeoutForClient)
        {
            if (!_clientTimeoutUpdatingFlag.Wait(0) || (DateTime.Now - _lastCliUpDateTime).TotalSeconds < 30)
            {
                _clientTimeoutUpdatingFlag.Set();
                ClientIsAccessable = true;

                SystemTask.Factory.StartNew(() => Client.Do(x =>
                {
                    // Marks the client inaccessible if UpdateTimeout has not returned within 2
                    // seconds. A successful return stops it first.
                    var cancelToken = new DispatcherTimer(TimeSpan.FromSeconds(2), DispatcherPriority.Input, (s, e) =>
                    {
                        ClientIsAccessable = false;
                        ((DispatcherTimer)s).Stop();
                    }, Application.Current.Dispatcher);
                    cancelToken.Start();
                    try
                    {
                        x.UpdateTimeout(timeoutForClient);
                        cancelToken.Stop();
                    }
                    catch (TimeoutException ex)
                    {
                        s_logger.Error("NetExamClient[{0}].UpdateClientTimer() {1}", _id, ex);
                        Client?.Unregister();
                    }
                    catch (CommunicationException ex)
                    {
                        s_logger.Error("NetExamClient[{0}].UpdateClientTimer() {1}", _id, ex);
                        Client?.Unregister();
                    }
                    finally
                    {
                        _lastCliUpDateTime = DateTime.Now;
                        _clientTimeoutUpdatingFlag.Reset();
                    }
                }));
            }
        }

        /// <summary>
        /// Restores the main countdown to 20 minutes and clears the bonus time. IsConnected and the
        /// Registration status both call this.
        /// </summary>
        private void ResetTimeOuts()
        {
            Dispatcher.CurrentDispatcher.Invoke(() =>
            {
                s_logger.Debug("NetExamClient[{0}] {1}", _id, "ResetTimeOuts");
                TimeOut = TimeSpan.FromMinutes(DefaultTimeOut);
                BonusTimeOut = TimeSpan.Zero;
            });
        }

        /// <summary>
        /// Detaches, disposes and nulls the timer so that StartTimer can create a new one. Further
        /// calls do nothing beyond logging.
        /// </summary>
        private void StopTimeOut()
        {
            s_logger.Debug("NetExamClient[{0}] {1}", _id, "StopTimeOut");
            if (_timer != null)
            {
                _timer.Enabled = false;
                _timer.Elapsed -= _timerElapsedHandler;
                _timer.Dispose();
                _timer = null;
            }
            _watch?.Stop();
            _watch = null;
        }

        /// <summary>
        /// Fail, Success and ProcessingTicketBonus require the client to hold a ticket and throw
        /// otherwise. ProcessingTicket only logs a warning. Registration resets the timeouts and
        /// clears the client's ticket state. ProcessingTicket starts the main countdown. The bonus
        /// status swaps the main countdown for the bonus one. Fail, Success and Interrupted stop
        /// counting. The bindings are then refreshed on the UI dispatcher.
        /// </summary>
        private void Client_OnClientTestingStatusChanged(NetExamClient cli, ClientTestingStatus status)
        {
            if (cli.ID != Client.ID)
            {
                s_logger.Warn(string.Format("Local and received client ids are not the same: {0}, {1}",
                    Client != null ? Client.ID : "---", cli.ID));
            }
            switch (status)
            {

                case ClientTestingStatus.Fail:
                    if (cli.Ticket == null)
                    {
                        throw new Exception("Ticket is null!");
                    }
                    StopTimeOut();
                    break;
                case ClientTestingStatus.Registration:
                    ResetTimeOuts();
                    {
                        NetExamClient localClient = Client;
                        if (localClient != null)
                        {
                            s_logger.Info("NetExamClient[{0}]: Client_OnClientTestingStatusChanged: client.Ticket = null", _id);
                            localClient.Ticket = null;
                            localClient.Blocks = new List<int>();
                            localClient.TicketBonus = null;
                        }
                    }
                    if (_initiatorServer)
                    {
                        _initiatorServer = false;
                    }
                    IsEnabled = true;
                    break;
                case ClientTestingStatus.ProcessingTicket:
                    if (cli.Ticket == null)
                    {
                        s_logger.Warn("NetExamClient[{0}]: ProcessingTicket status: Client.Ticket is null", _id);
                    }
                    StartTimeOut();
                    break;
                case ClientTestingStatus.ProcessingTicketBonus:
                    if (cli.Ticket == null)
                    {
                        throw new Exception("Ticket is null!");
                    }
                    // StartTimer ignores the call while the main timer exists, so that timer must
                    // be stopped first.
                    StopTimeOut();
                    StartBonusTimeOut();
                    break;
                case ClientTestingStatus.Success:
                    if (cli.Ticket == null)
                    {
                        throw new Exception("Ticket is null!");
                    }
                    StopTimeOut();
                    break;
                case ClientTestingStatus.Interrupted:
                    StopTimeOut();
                    break;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                OnPropertyChanged(() => CanTurnClientOff);
                OnPropertyChanged(() => ImageStatus);
                OnPropertyChanged(() => TestingStatusString);
                OnPropertyChanged(() => ReexaminationString);
                _turnoffClientPCCommand.InvalidateCanExecute();
            });
        }

        /// <summary>
        /// Any client's status change can change CanTurnClientOff for clients on the same PC, so
        /// the command is always re-evaluated. Only this slot's own client updates IsEnabled, which
        /// stays enabled while that client is not interacting.
        /// </summary>
        private void NetExamClient_BroadcastClientTestingStatusChanged(NetExamClient client, ClientTestingStatus status)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    OnPropertyChanged(() => CanTurnClientOff);
                    _turnoffClientPCCommand.InvalidateCanExecute();
                });

                if (client != null && client.ID == _id)
                    IsEnabled = !client.Return(x => x.IsInteracting, false);
            }
            catch (NullReferenceException ex)
            {
                s_logger.Error("NetExamClient[{0}]: broadcast status changed", _id, ex);
            }
        }

        /// <summary>
        /// Ignored while the application is closing or when the client is null. For this slot's own
        /// client, it refreshes the connection bindings and detaches the reset-timeout handler. For
        /// another client on the same PC, it re-attaches the status handler so the turn-off state
        /// stays current.
        /// </summary>
        private void NetExamClientManagerOnClientDisconnect(NetExamClient client)
        {
            s_logger.Trace("NetExamClient[{0}]: NetExamClientManager_OnClientDisconnect", client?.ID);

            if (App.Current.IsClosing)
            {
                return;
            }

            if (client == null)
            {
                return;
            }

            if (client.ID == _id)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    OnPropertyChanged(() => IsConnected);
                    OnPropertyChanged(() => CanTurnClientOff);
                });

                client.ResetTimeoutRequest -= Client_ResetTimeoutRequest;

                return;
            }

            if (Client != null && client.UniquePCIndentifier == Client.UniquePCIndentifier)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    OnPropertyChanged(() => CanTurnClientOff);
                });

                // Removing before adding leaves exactly one subscription, however often this runs.
                client.OnClientTestingStatusChanged -= ClientTestingStatusChanged;
                client.OnClientTestingStatusChanged += ClientTestingStatusChanged;
            }
        }

        /// <summary>
        /// Refreshes the turn-off button only when the reporting client shares this slot's PC
        /// identifier.
        /// </summary>
        private void ClientTestingStatusChanged(NetExamClient client, ClientTestingStatus status)
        {
            client.Do(t =>
            {
                if (t.UniquePCIndentifier == Client.Return(x => x.UniquePCIndentifier, null))
                {
                    Application.Current.Dispatcher.Invoke(() => { OnPropertyChanged(() => CanTurnClientOff); });
                }
            });
        }

        /// <summary>
        /// Mirrors the disconnect handler. For its own client it refreshes the bindings and
        /// attaches Client_ResetTimeoutRequest exactly once, by removing it before adding it.
        /// </summary>
        private void NetExamClientManagerOnClientConnect(NetExamClient client)
        {
            if (App.Current.IsClosing)
            {
                return;
            }

            if (client == null)
            {
                return;
            }

            if (client.ID == _id)
            {
                s_logger.Trace("NetExamClient[{0}]: NetExamClientManager_OnClientConnect", client.ID);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    OnPropertyChanged(() => IsConnected);
                    OnPropertyChanged(() => CanTurnClientOff);
                    OnPropertyChanged(() => ClientIsAccessable);
                    OnPropertyChanged(() => Client);
                });

                client.ResetTimeoutRequest -= Client_ResetTimeoutRequest;
                client.ResetTimeoutRequest += Client_ResetTimeoutRequest;

                return;
            }

            if (Client != null && Client.UniquePCIndentifier != null && client.UniquePCIndentifier == Client.UniquePCIndentifier)
            {
                Application.Current.Dispatcher.Invoke(() => { OnPropertyChanged(() => CanTurnClientOff); });
            }
        }

        /// <summary>
        /// Bound through TurnoffClientPCCommand. Proceeds only if the client is connected and the
        /// user explicitly answers yes to the prompt.
        /// </summary>
        private void ShutdownRemotePC()
        {
            if (IsConnected && MsgWindow.Show(Common.MessageText.LessonShutdownPCPrompt, "", Common.MsgWindowType.YesNo) == true)
                ShutdownPC();
        }

        /// <summary>
        /// Requires Student to be set, and Ticket or QuestionCategory to be set for the procedures
        /// that use them. CanInterrupt stays false during the call and is restored in the finally
        /// block, even on failure. The ClientInfo is filled with the Inspector or teacher rules,
        /// then a ticket factory matching the procedure is attached. The approval request runs off
        /// the calling thread.
        /// </summary>
        public void ExecuteRegistration()
        {
            s_logger.Trace("NetExamClient[{0}]: register new test", Client.ID);
            CanInterrupt = false;
            try
            {
                NetExamClient cli = Client;
                IsEnabled = false;
                _reexaminationString = string.Empty;
                IsSaved = false;

                // The Inspector control type means an exam. The inspector rules accept only the
                // method procedures and ERandomTicket, and throw NotImplementedException for the
                // others.
                var isExam = TestControl.Current.LessonControlType == LessonControlType.Inspector;
                var clientInfo = new ClientInfo
                {
                    ID = Name,
                    StudentId = Student.Id,
                    Name = Student.Name,
                    TestProcedure = TestControl.Current.TestProcedure,
                    CategoryName = _studentCategoryService.GetStudentCategories()[Student.CategoryType],
                    Birthday = Student.Birthday,
                    UniqueID = cli.Return(x => x.UniquePCIndentifier, Name),
                    IsExam = isExam,
                    ExplicitTicket = TicketNumber != -1 && !UseRandomTicket,
                    TestName = ""
                };

                if (isExam)
                {
                    SetInspectorRelatedData(clientInfo);
                }
                else
                {
                    SetTeacherRelatedData(clientInfo);
                }

                clientInfo.InspectorName =
                    $"{_instructorService.GetCurrentUser().LastName} {_instructorService.GetCurrentUser().FirstName} {_instructorService.GetCurrentUser().MidName}";

                var category = Student.CategoryType;
                clientInfo.TicketCategory =
                    _ticketCategoryService.GetTicketCategoryNameByStudentCategory(category);
                if (clientInfo.TestProcedure == e_test_procedures.EMethodWithoutError ||
                    clientInfo.TestProcedure == e_test_procedures.EMethodWithError ||
                    clientInfo.TestProcedure == e_test_procedures.EMethodWithoutAnswerWithoutBonus ||
                    clientInfo.TestProcedure == e_test_procedures.EMethodWithoutAnswerWithBonus ||
                    clientInfo.TestProcedure == e_test_procedures.ERandomTicket)
                {
                    // Answers are shuffled for the two without-answer procedures and always in
                    // exams.
                    var shaffleAnswers = (clientInfo.TestProcedure == e_test_procedures.EMethodWithoutAnswerWithoutBonus ||
                        clientInfo.TestProcedure == e_test_procedures.EMethodWithoutAnswerWithBonus)
                          || isExam;
                    // The lambda captures this list, so whatever GenerateNewTicket stores in it
                    // through ref carries over to later factory calls for this registration.
                    IList<Guid> ticketsExclude = new List<Guid>();
                    // Random mode passes -1 so that the service picks the ticket.
                    var tid = UseRandomTicket ? -1 : TicketNumber;
                    cli.TicketFactory =
                        new Toolkit.Patterns.LambdaFactory<TicketContract>(
                            () => _ticketService.GenerateNewTicket(category, ref ticketsExclude, tid, shaffleAnswers));
                }

                if (clientInfo.TestProcedure == e_test_procedures.ETheme)
                {
                    cli.TicketFactory =
                        new Toolkit.Patterns.LambdaFactory<TicketContract>(
                            () => _ticketService.GenerateNewTheme(category, QuestionCategory, UseRandomTicket));
                    clientInfo.TestName = QuestionCategory.Name;
                    clientInfo.ExplicitTicket = true;
                }

                if (clientInfo.TestProcedure == e_test_procedures.ESelectedTicket)
                {
                    cli.TicketFactory =
                        new Toolkit.Patterns.LambdaFactory<TicketContract>(() =>
                        {
                            s_logger.Info("NetExamClient[{0}]: GenerateNewTest({1}, {2}, {3})", _id, category, Ticket.Id, UseRandomTicket);
                            return _ticketService.GenerateNewTest(category, Ticket, UseRandomTicket);
                        });
                    clientInfo.TestName = Ticket.Name;
                    clientInfo.ExplicitTicket = true;
                }

                // Both rule sets fill in clientInfo.TimeOut before this point. The countdown later
                // starts from this value.
                TimeOut = clientInfo.TimeOut;

                if (cli != null)
                {
                    // The client calls back through this when it asks for a ticket, which raises
                    // the visible and audible prompt.
                    cli.TicketRequest = OnTicketRequested;

                    SystemTask.Factory.StartNew(() =>
                    {
                        s_logger.Trace("NetExamClient[{0}]:  Registration-> [Client] ItIsYou", Client?.ID);
                        cli.RequestDataApprovement(clientInfo);
                    });
                }
            }
            finally
            {
                CanInterrupt = true;
            }
        }

        /// <summary>
        /// BeginInvoke queues the flag change on the UI thread without waiting. The beep plays
        /// right away.
        /// </summary>
        private void OnTicketRequested()
        {
            App.Current.Dispatcher.BeginInvoke(() =>
            {
                TicketRequestVisible = true;
            });
            SystemSounds.Beep.Play();
        }

        /// <summary>
        /// Reads the lesson settings controls, so it must run on the UI thread. EMethodWithoutError
        /// and EMethodWithoutAnswerWithBonus fix the error count at 2. Individual theme or
        /// selected-ticket tests use the ErrorCount property. Other procedures parse tbErrorCount,
        /// and Int32.Parse throws on non-numeric text. An inner exam then overrides the flags and
        /// forces a random ticket.
        /// </summary>
        private void SetTeacherRelatedData(ClientInfo clientInfo)
        {
            var ctrlLS = TestControl.Current.ctrlLessonSettings;
            clientInfo.ShowErrors = ctrlLS.chbShowErrors.IsChecked.GetValueOrDefault();
            clientInfo.IsCanNewTicket = ctrlLS.chbGetNewTicket.IsChecked.GetValueOrDefault();
            if (clientInfo.TestProcedure == e_test_procedures.EMethodWithoutError)
            {
                clientInfo.AllowAnswerAllQuestion = false;
                clientInfo.ErrorCount = 2;
            }
            else if (clientInfo.TestProcedure == e_test_procedures.EMethodWithoutAnswerWithBonus)
            {
                clientInfo.AllowAnswerAllQuestion = ctrlLS.chbAllowAnswerAllQuestions.IsChecked.GetValueOrDefault();
                clientInfo.ErrorCount = 2;
            }
            else
            {
                if ((clientInfo.TestProcedure == e_test_procedures.ETheme ||
                    clientInfo.TestProcedure == e_test_procedures.ESelectedTicket) && UseIndividuallyTest)
                {
                    clientInfo.AllowAnswerAllQuestion =
                        ctrlLS.chbAllowAnswerAllQuestions.IsChecked.GetValueOrDefault();
                    clientInfo.ErrorCount = ErrorCount;
                }
                else
                {
                    clientInfo.AllowAnswerAllQuestion =
                        ctrlLS.chbAllowAnswerAllQuestions.IsChecked.GetValueOrDefault();
                    clientInfo.ErrorCount = Int32.Parse(ctrlLS.tbErrorCount.Text);
                }
            }

            if (ctrlLS.CurrentTestType == e_test_types.t_inner_exam)
            {
                clientInfo.IsCanNewTicket = false;
                clientInfo.ShowErrors = false;
                clientInfo.ErrorCount = 2;
                clientInfo.ExplicitTicket = false;
                UseRandomTicket = true;
            }

            // Group theme or ticket tests never allow requesting a new ticket. Only individual
            // tests keep the checkbox value.
            if (clientInfo.TestProcedure == e_test_procedures.ETheme || clientInfo.TestProcedure == e_test_procedures.ESelectedTicket)
            {
                if (!UseIndividuallyTest)
                {
                    clientInfo.IsCanNewTicket = false;
                }
            }

            clientInfo.TimeOut = GetDefaultTimeOut(clientInfo.TestProcedure);
        }

        /// <summary>
        /// Gives 20 minutes for the two fixed-error method procedures and StartTimeout for
        /// individual theme or selected-ticket tests. Otherwise it uses the minutes typed in
        /// tbTimeOut, read from a WPF control and parsed with Int32.Parse. For example, "25" gives
        /// 25 minutes.
        /// </summary>
        private TimeSpan GetDefaultTimeOut(e_test_procedures testProcedure)
        {
            if (testProcedure == e_test_procedures.EMethodWithoutError ||
                testProcedure == e_test_procedures.EMethodWithoutAnswerWithBonus)
            {
                return TimeSpan.FromMinutes(DefaultTimeOut); 
            }

            if ((testProcedure == e_test_procedures.ETheme ||
                testProcedure == e_test_procedures.ESelectedTicket) && UseIndividuallyTest)
            {
                return StartTimeout;
            }

            return TimeSpan.FromMinutes(Int32.Parse(TestControl.Current.ctrlLessonSettings.tbTimeOut.Text));
        }

        /// <summary>
        /// Exam rules ignore most settings. Errors are hidden and new tickets are refused. The two
        /// with-error procedures take the answer-all checkbox, 20 minutes and 2 errors. The two
        /// fixed methods take 20 minutes and 2 errors, and ERandomTicket takes 45 minutes and 3
        /// errors. Any other procedure throws.
        /// </summary>
        private static void SetInspectorRelatedData(ClientInfo clientInfo)
        {
            clientInfo.ShowErrors = false;
            clientInfo.AllowAnswerAllQuestion = false;
            clientInfo.IsCanNewTicket = false;
            switch (clientInfo.TestProcedure)
            {
                case e_test_procedures.EMethodWithError:
                case e_test_procedures.EMethodWithoutAnswerWithoutBonus:
                    clientInfo.AllowAnswerAllQuestion =
                        TestControl.Current.ctrlLessonSettings.chbAllowAnswerAllQuestions.IsChecked.GetValueOrDefault();
                    clientInfo.TimeOut = TimeSpan.FromMinutes(DefaultTimeOut);
                    clientInfo.ErrorCount = 2;
                    break;
                case e_test_procedures.EMethodWithoutAnswerWithBonus:   
                case e_test_procedures.EMethodWithoutError:
                    clientInfo.TimeOut = TimeSpan.FromMinutes(DefaultTimeOut);
                    clientInfo.ErrorCount = 2;
                    break;
                case e_test_procedures.ERandomTicket:
                    clientInfo.TimeOut = TimeSpan.FromMinutes(45);
                    clientInfo.ErrorCount = 3;
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Only raises notifications. The side effects of IsConnected and the other getters run
        /// when the bindings read them.
        /// </summary>
        public void UpdateState()
        {
            OnPropertyChanged(() => IsConnected, () => IsEnabled, () => TestingStatusString, () => ImageStatus,
                () => ClientIsAccessable, () => Client, () => Student, () => ReexaminationString);
        }

        /// <summary>
        /// A null group maps to Guid.Empty, the key used for the all-active-students list.
        /// GroupCacheUpdated fires only if an entry was actually removed, while GroupUpdated always
        /// fires.
        /// </summary>
        public static void ClearCache(Group group)
        {
            var gid = group.Return(x => x.Id, default(Guid));

            if (StudentsCache.Remove(gid))
                GroupCacheUpdated.InvokeSafe(gid);

            GroupUpdated.InvokeSafe(gid);
        }

        /// <summary>
        /// Guid.Empty stands for the case without a group and holds all active students. A group
        /// key holds that group's non-archived students. A cached list is reused as is. The chosen
        /// list becomes the shared _studentList and is written back to the cache.
        /// </summary>
        void update_studentList(Group group)
        {
            Guid gid;
            List<Student> students;

            if (group == null)
            {
                gid = Guid.Empty;

                if (!StudentsCache.TryGetValue(gid, out students))
                    students = _studentService.GetActiveStudents().ToList();
            }
            else
            {
                gid = group.Id;

                if (!StudentsCache.TryGetValue(gid, out students))
                    students = group.Students.Where(s => !s.IsArchive).ToList();
            }

            _studentList = students;
            StudentsCache[gid] = _studentList;
        }


        /// <summary>
        /// Static and keyed by group id, so one load serves every instance until ClearCache removes
        /// the entry.
        /// </summary>
        private static readonly Dictionary<Guid, List<Student>> StudentsCache = new Dictionary<Guid, List<Student>>();

        /// <summary>
        /// Acts only when connected. A timed-out stop request uninitializes the client, refreshes
        /// the bindings and raises the manager's disconnect event. A communication failure is only
        /// logged. In both cases the client is then put back to Registration with its ticket data
        /// cleared, and the slot is re-enabled.
        /// </summary>
        internal void Stop()
        {
            if (IsConnected)
            {
                _initiatorServer = true;
                StopTimeOut();
                NetExamClient cli = Client;
                if (cli != null)
                {
                    try
                    {
                        cli.RequestStopExam(false);
                    }
                    catch (TimeoutException ex)
                    {
                        s_logger.Error("NetExamClient[{0}]: stop", _id, ex);
                        NetExamClientManager.Uninitalize(cli);
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            OnPropertyChanged(() => IsConnected);
                            OnPropertyChanged(() => ImageStatus);
                            OnPropertyChanged(() => TestingStatusString);
                        });
                        NetExamClientManager.InvokeOnClientDisconnectEvent(cli);
                    }
                    catch (CommunicationException ex)
                    {
                        s_logger.Error("NetExamClient[{0}]: stop", _id, ex);
                    }
                    s_logger.Trace("NetExamClient[{0}]: stop: client.Ticket = null", _id);
                    cli.ClientTestingStatus = ClientTestingStatus.Registration;
                    cli.Ticket = null;
                    cli.Blocks = new List<int>();
                    cli.TicketBonus = null;
                }
            }
            IsEnabled = true;
            UpdateState();
        }

        /// <summary>
        /// Runs at most once per registration, because IsSaved is cleared only by
        /// ExecuteRegistration. Client must exist. The values are copied under the lock so that the
        /// saved ticket, student, exam and timers belong together. An empty active-block list
        /// becomes null, which means no bonus questions. The central server is notified whatever
        /// SaveTest returns.
        /// </summary>
        public void Save()
        {
            if (!IsSaved)
            {
                Student localStudent;
                Exam localPreparedExam;
                TicketContract ticketSent;
                List<QuestionContract> questionsActiveBlocks;
                TimeSpan timeoutsent;
                TimeSpan bonustimeoutsent;
                lock (_syncRoot)
                {
                    NetExamClient cli = Client;
                    ticketSent = cli.Ticket;
                    questionsActiveBlocks = cli.TicketActiveBlocks
                        .If(x => x.Count > 0).Return(x => x.ToList(), null);
                    localStudent = Student;
                    localPreparedExam = CurrentExam;
                    timeoutsent = TimeOut;
                    bonustimeoutsent = BonusTimeOut;
                }
                IsSaved = _examService.SaveTest(localStudent, timeoutsent, bonustimeoutsent, localPreparedExam, ticketSent, questionsActiveBlocks);
                SendExamDataToCentralServer(localPreparedExam, timeoutsent, questionsActiveBlocks, bonustimeoutsent,
                                            localStudent, ticketSent);
            }
        }

        /// <summary>
        /// Builds one item per question. The correct answer number comes from the first correct
        /// answer, and First throws if none is marked. The chosen answer number is set only when
        /// the user selected something, and then comes from the first selected answer.
        /// </summary>
        private static void FillTraineeExamDataItems(TrafficLawsExamDriverData traineeExamData,
                                                     List<QuestionContract> questions,
                                                     bool isBonusQuestions)
        {
           questions.ForEach(q => 
                {
                    var dataItems = new TrafficLawsDriverDataItems
                                        {
                                            IsAdditionalQuestion = isBonusQuestions,
                                            IsCorrect = q.IsAnswerCorrect,
                                            QuestionNumber = q.QuestionNum,
                                            TicketNumber = q.TicketNum,
                                            CorrectAnswerNumber = q.Answers
                                                                        .First(a => a.IsCorrect).Num
                                                                };

                                     if (q.Answers.Any(a => a.IsUserSelected))
                                     {
                                         dataItems.AnswerNumber = q.Answers
                                                                    .Where(a => a.IsUserSelected)
                                                                    .Select(a => a.Num)
                                                                    .First();
                                     }

                                    traineeExamData.TrafficLawsDriverDataItems.Add(dataItems);
                });

        }

        /// <summary>
        /// Maps the procedure to a testing kind. ERandomTicket has no case and keeps the default.
        /// Time spent is the default limit minus the time left. For example, an Inspector
        /// ERandomTicket test with 30:15 left took 14:45 before RoundTimeSpan. Pass or fail is
        /// looked up with the current testing number minus one.
        /// </summary>
        private void SendExamDataToCentralServer(Exam exam, TimeSpan timeout, List<QuestionContract> bonusTicket, TimeSpan bonusTimeOut, Student student, TicketContract ticket)
        {
            var examData = new TrafficLawsExamData
                               {
                                   Id = exam.Id,
                                   TestingBeginTime = exam.Dt,
                                   TestingEndTime = DateTime.Now,
                                   InstructorId = _instructorService.GetCurrentUser().Id
                               };
            switch ((e_test_procedures)exam.Metodik)
            {
                   case e_test_procedures.EMethodWithoutError:
                   case e_test_procedures.EMethodWithError:
                       examData.TestingKind = ETestingKind.Exam;
                       break;
                   case e_test_procedures.ETheme:
                       examData.TestingKind = ETestingKind.Theme;
                       break;
                   case e_test_procedures.ESelectedTicket:
                       examData.TestingKind = ETestingKind.IndividualTicket;
                       break;
                   case e_test_procedures.EMethodWithoutAnswerWithoutBonus:
                   case e_test_procedures.EMethodWithoutAnswerWithBonus:
                       examData.TestingKind = ETestingKind.TestingWithoutAnswer;
                       break;
            }
            
            examData.TestingMethod = ((e_test_procedures) exam.Metodik == e_test_procedures.EMethodWithoutError ||
                                      (e_test_procedures)exam.Metodik == e_test_procedures.EMethodWithoutAnswerWithBonus)
                                         ? ETestingMethod.Question
                                         : ETestingMethod.Ticket;

            var defaultExamTimeOut = TestControl.Current.LessonControlType == LessonControlType.Inspector
                ? TimeSpan.FromMinutes((e_test_procedures)exam.Metodik == e_test_procedures.ERandomTicket ? 45 : DefaultTimeOut)
                : GetDefaultTimeOut((e_test_procedures)exam.Metodik);
            var examTime = (defaultExamTimeOut - timeout).RoundTimeSpan();

            var bonusTimer = TimeSpan.Zero;

            if (bonusTicket != null)
            {
                // Allows one minute per bonus question. For example, 5 questions with 2:30 left
                // add 2:30 of bonus time, which is also added to the exam time.
                bonusTimer = (TimeSpan.FromMinutes((double)bonusTicket.Count) - bonusTimeOut).RoundTimeSpan();
                examTime += bonusTimer;
            }

            var traineeExamData = new TrafficLawsExamDriverData
                                      {
                                          Id = Guid.NewGuid(),
                                          ExamDataId = examData.Id,
                                          ExamTime = examTime,
                                          BonusTimer = bonusTimer,
                                          IsPassed = _examService.ExamIsCorrect(exam, student, _examStudentService.GetTestingNum(student.Id, exam.Id) - 1),
                                          DriverId = student.Id,
                                          TrafficLawsDriverDataItems = new List<TrafficLawsDriverDataItems>()
                                      };
            FillTraineeExamDataItems(traineeExamData, ticket.Questions.ToList(), false);

            if (bonusTicket != null)
            {
                FillTraineeExamDataItems(traineeExamData, bonusTicket, true);
            }

            // Posts only in net mode, first the exam record and then the trainee record that
            // refers to it through ExamDataId.
            if (App.Current.IsNetMode())
            {
                string url =  ServiceSettings.Current.NetServerAddress + "/store/trafficlawsexam/exam";
                _restService.SendPostRequest(url, JsonConvert.SerializeObject(examData));

                url = ServiceSettings.Current.NetServerAddress + "/store/trafficlawsexam/userexam";
                _restService.SendPostRequest(url, JsonConvert.SerializeObject(traineeExamData));
            }
        }

        private void OnExamChanged()
        {
            UpdateState();
        }

        public bool IsReexamination(Exam exam, Student student)
        {
            return _examStudentService.IsReexamination(exam, student);
        }

        /// <summary>
        /// Does nothing if no client is registered under _id.
        /// </summary>
        public void Shutdown()
        {
            Client.Do(RequestClientShutdown);
        }

        /// <summary>
        /// Marks the shutdown as server-initiated and always removes this slot from TestObjects.
        /// The remote shutdown request is sent, on a background task, only while the client is
        /// connected and enabled.
        /// </summary>
        private void RequestClientShutdown(NetExamClient cli)
        {
            _initiatorServer = true;
            TestControl.Current.TestObjects.Remove(this);
            if (IsConnected && IsEnabled)
            {
                SystemTask.Factory.StartNew(cli.RequestShutdown);
            }
        }

        /// <summary>
        /// Raised by SessionFinished before the client is notified and the slot is cleared.
        /// </summary>
        public event EventHandler OnSessionFinished;

        /// <summary>
        /// -1 means no explicit ticket. ExecuteRegistration then treats the ticket as non-explicit
        /// and lets the service choose.
        /// </summary>
        public int TicketNumber { get; set; }

        public bool TicketRequestVisible
        {
            get
            {
                return _ticketRequestVisible;
            }
            private set
            {
                UpdateProperty(() => TicketRequestVisible, ref _ticketRequestVisible, value);
            }
        }

        /// <summary>
        /// Acts only while connected and enabled. After the remote PC is told to shut down, every
        /// slot whose client shares that PC identifier is removed from TestObjects. Each other
        /// client is unregistered and its PC banned. The PC is also banned under the original
        /// identifier, for DefaultBonusTimeOut seconds. Any exception is logged and swallowed.
        /// </summary>
        public void ShutdownPC()
        {
            s_logger.Info("NetExamClient[{0}]: ShutdownPC started", _id);
            Client.Do(cli =>
            {
                try
                {
                    s_logger.Trace("NetExamClient[{0}]: ShutdownPC: shutdown PC command for {1}", _id, cli.UniquePCIndentifier);
                    if (IsConnected && IsEnabled)
                    {
                        s_logger.Trace("NetExamClient[{0}]: ShutdownPC: about to invoke RPC for the client", _id);
                        cli.RequestShutdownPC();
                        s_logger.Trace("NetExamClient[{0}]: ShutdownPC: RPC done!", _id);
                        var uid = cli.UniquePCIndentifier;

                        foreach (var l in NetExamClientManager.Clients.Where(x => x.UniquePCIndentifier == uid)
                            .Select(x => TestControl.Current.TestObjects.FirstOrDefault(t => t._id == x.ID)).ToList())
                        {
                            TestControl.Current.TestObjects.Remove(l);
                            var l_cli = l.Client;
                            if (l_cli != cli && l_cli != null)
                            {
                                s_logger.Info("NetExamClient[{0}]: ShutdownPC", _id);

                                l_cli.Do(x => x.Unregister());

                                NetExamClientManager.BanPC(l_cli.UniquePCIndentifier, TimeSpan.FromSeconds(DefaultBonusTimeOut));
                            }
                        }
                        s_logger.Trace("NetExamClient[{0}]: ShutdownPC: data cleaned up", _id);
                        NetExamClientManager.BanPC(uid, TimeSpan.FromSeconds(DefaultBonusTimeOut));
                        s_logger.Trace("NetExamClient[{0}]: ShutdownPC: client unregistered", _id);
                    }
                    s_logger.Trace("NetExamClient[{0}]: ShutdownPC done", _id);
                }
                catch (Exception ex)
                {
                    s_logger.Error("NetExamClient[{0}]: ShutdownPC", _id, ex);
                }
            });
        }

        public static bool? LastExamCurrect(Student student)
        {
            return null;
        }

        /// <summary>
        /// Acts only while a test is past Registration. The stop request passes true, where Stop
        /// passes false. The client is then returned to Registration with its ticket data cleared,
        /// and the slot is re-enabled.
        /// </summary>
        internal void ShutdownIncorrectData()
        {
            if (IsConnected && Client.ClientTestingStatus != ClientTestingStatus.Registration)
            {
                _initiatorServer = true;
                Client.RequestStopExam(true);
                Client.ClientTestingStatus = ClientTestingStatus.Registration;
                NetExamClient cli = Client;
                if (cli != null)
                {
                    s_logger.Debug("NetExamClient[{0}]: ShutdownIncorrectData: client.Ticket = null", _id);
                    cli.Ticket = null;
                    cli.Blocks = new List<int>();
                    cli.TicketBonus = null;
                }
                IsEnabled = true;
            }
        }

        internal void OnClientUpdate()
        {

        }

        /// <summary>
        /// Notifies subscribers first, tells the client on a background task, then clears the
        /// student and the ticket. Clearing the Ticket already refreshes the list, and it is
        /// refreshed again explicitly.
        /// </summary>
        internal void SessionFinished()
        {
            OnSessionFinished.InvokeSafe(this);
            Client.Do(x => SystemTask.Factory.StartNew(x.NotifySessionFinished));
            Student = null;
            Ticket = null;
            OnPropertyChanged(() => StudentsList);
        }

        /// <summary>
        /// Refreshes the student list and all state bindings when a session begins.
        /// </summary>
        internal void SessionStarted()
        {
            OnPropertyChanged(() => StudentsList);
            UpdateState();
        }
    }
}
