/*
 * Runs one exam workstation's session from the instructor's side. It holds the chosen student, the
 * test settings and the countdowns for a single connected client, and exposes them to the view
 * through Catel registered properties. A passive bbv state machine, built in InitializeFsm, turns
 * client testing statuses into states. Those states' entry and exit actions build the question
 * set, start and stop timers, and save results. Start validates, then ExecuteRegistration gives
 * the client ticket factories and fires ExamStartedEvent. Stop confirms, saves, stops the client
 * and fires ExamStoppedEvent, while timer ticks push the remaining time to the client over calls
 * that may time out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Media;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using AutoMapper;
using bbv.Common.StateMachine;
using bbv.Common.StateMachine.Extensions;
using bbv.Common.StateMachine.Internals;
using Catel;
using Catel.Collections;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Catel.Windows.Threading;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.TestGenerator;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Localization;
using Dorleria.Toolkit.Patterns;
using Dorleria.NetExam.DB.Entities;
using NetExamService;
using NLog;
using SharedNetExam.Legacy;
using SharedNetExam.WCF;
using MessageText = Dorleria.NetExam.Common.MessageText;
using Timer = System.Timers.Timer;

namespace Dorleria.NetExam.ViewModels
{
    /// <summary>
    /// Catel view model whose public properties read and write registered PropertyData slots
    /// through GetValue/SetValue. Because of this, every assignment raises a change notification,
    /// including the many assignments made inside state entry actions. Those notifications drive
    /// the registered callbacks, the two ViewModelToModel mappings and the derived timing values
    /// recomputed in OnPropertyChanged at the end of the class.
    /// </summary>
    public class TestViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        /// A single static logger is shared by every slot, so the messages below include Name (the
        /// client ID) to tell the slots apart in the log.
        /// </summary>
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly StudentControlModel _studentControlModel;
        private readonly ITestGeneratorFactory _testGeneratorFactory;
        private readonly TestControlModel _testControlModel;
        private readonly IInstructorService _instructorService;
        private readonly IStudentCategoryService _studentCategoryService;
        private readonly ITicketCategoryService _ticketCategoryService;
        private readonly IExamService _examService;
        private readonly IMsgWindowService _msgWindowService;
        private readonly ITicketDetailsService _ticketDetailsService;
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// Each instance owns its own machine, so every client slot tracks its session
        /// independently. It is created here but only configured and started by InitializeFsm,
        /// which the public constructor calls last.
        /// </summary>
        private readonly PassiveStateMachine<EContextStates, EEvents> _fsm = new PassiveStateMachine<EContextStates, EEvents>();
        private string _testName;
        /// <summary>
        /// _timer and _watch are shared by the main countdown and the bonus countdown. StartTimeOut
        /// and StartBonusTimeOut replace them, and StopTimeOut and StopBonusTimeOut disable and
        /// drop the timer, so only the most recently started countdown is referenced here.
        /// </summary>
        private Timer _timer;
        private Stopwatch _watch;
        /// <summary>
        /// Minutes of bonus time granted per full group of three bonus questions;
        /// GetBonusTicketTimeout multiplies it by the question count divided by three.
        /// </summary>
        private const int DEFAULT_BONUS_TIME_OUT = 5;//min

        /// <summary>
        /// Static status-to-event map read by OnClientUpdate; a status that has no entry here would
        /// make the dictionary indexer throw KeyNotFoundException instead of firing an event.
        /// </summary>
        private static IDictionary<ClientTestingStatus, EEvents> _testingStatusToEventDict = new Dictionary<ClientTestingStatus, EEvents>
        {
            { ClientTestingStatus.Fail, EEvents.ClientTestingStatusFail },
            { ClientTestingStatus.None, EEvents.ClientTestingStatusNone },
            { ClientTestingStatus.ProcessingTicket, EEvents.ClientTestingStatusProcessingTicket },
            { ClientTestingStatus.ProcessingTicketBonus, EEvents.ClientTestingStatusProcessingTicketBonus },
            { ClientTestingStatus.Success, EEvents.ClientTestingStatusSuccess },
            { ClientTestingStatus.ViewErrors, EEvents.ClientTestingStatusViewErrors },
            { ClientTestingStatus.ViewInfo, EEvents.ClientTestingStatusViewInfo },
            { ClientTestingStatus.WaitIsItYou, EEvents.ClientTestingStatusWaitIsItYou },
            { ClientTestingStatus.TryMore, EEvents.ClientTestingStatusTryMore }
        };

        /// <summary>
        /// Per-instance map with the same pairs, read by OnClientTestingStatusChanged when it
        /// translates a client's status change into a state machine event.
        /// </summary>
        private readonly Dictionary<ClientTestingStatus, EEvents> _testingStatusDict = new Dictionary<ClientTestingStatus, EEvents>
        {
            { ClientTestingStatus.Fail, EEvents.ClientTestingStatusFail },
            { ClientTestingStatus.None, EEvents.ClientTestingStatusNone },
            { ClientTestingStatus.ProcessingTicket, EEvents.ClientTestingStatusProcessingTicket },
            { ClientTestingStatus.ProcessingTicketBonus, EEvents.ClientTestingStatusProcessingTicketBonus },
            { ClientTestingStatus.Success, EEvents.ClientTestingStatusSuccess },
            { ClientTestingStatus.ViewErrors, EEvents.ClientTestingStatusViewErrors },
            { ClientTestingStatus.ViewInfo, EEvents.ClientTestingStatusViewInfo },
            { ClientTestingStatus.WaitIsItYou, EEvents.ClientTestingStatusWaitIsItYou },
            { ClientTestingStatus.TryMore, EEvents.ClientTestingStatusTryMore }
        };


        /// <summary>
        /// When a settings view model is assigned and it reports CanStartTest, the callback fires
        /// InitializedEvent. In InitialState or StudentSelectedState, that moves the slot to
        /// InitializedContextState, ready to start.
        /// </summary>
        public static readonly PropertyData GimsClientTestSettingsViewModelProperty = RegisterProperty("GimsClientTestSettingsViewModel", typeof(ClientTestSettingsBaseViewModel), null, (sender, args) =>
           {
               var vm = sender as TestViewModel;

               if (vm == null)
                   return;

               if (vm.GimsClientTestSettingsViewModel.CanStartTest)
                   vm._fsm.Fire(EEvents.InitializedEvent);
           });


        public static readonly PropertyData TestProcessControlViewModelProperty = RegisterProperty("TestProcessControlViewModel", typeof(TestProcessControlViewModel));


        public static readonly PropertyData ClientViewModelProperty = RegisterProperty("ClientViewModel", typeof(ClientViewModel));


        /// <summary>
        /// The callback fires StudentSelectedEvent only for a non-null selection, but it copies the
        /// selection into TestModel.StudentModel in every case. Clearing the selection, for example
        /// when UpdateStudentList cannot find the previous student, therefore also clears the
        /// model's student.
        /// </summary>
        public static readonly PropertyData StudentViewModelProperty =
            RegisterProperty("StudentViewModel", typeof(StudentViewModel), null, (sender, args) =>
            {

                var vm = sender as TestViewModel;

                if (vm == null)
                    return;

                if (vm.StudentViewModel != null)
                    vm._fsm.Fire(EEvents.StudentSelectedEvent);

                vm.TestModel.StudentModel = vm.StudentViewModel?.Student;

            });


        /// <summary>
        /// The default factory yields null only in the designer and a fresh empty collection at run
        /// time; UpdateStudentList relies on this collection being non-null.
        /// </summary>
        public static readonly PropertyData StudentsListProperty = RegisterProperty(
            "StudentsList", typeof(FastObservableCollection<StudentViewModel>),
            () => CatelEnvironment.IsInDesignMode
                        ? null
                        : new FastObservableCollection<StudentViewModel>());


        public static readonly PropertyData IsReexaminationProperty = RegisterProperty("IsReexamination", typeof(bool));


        public static readonly PropertyData CanInterruptProperty = RegisterProperty("CanInterrupt", typeof(bool), false);


        public static readonly PropertyData IsTicketRequestVisibleProperty = RegisterProperty("IsTicketRequestVisible", typeof(bool));


        public static readonly PropertyData BonusTimeOutProperty = RegisterProperty("BonusTimeOut", typeof(TimeSpan));


        public static readonly PropertyData TestingTimeoutProperty = RegisterProperty("TestingTimeout", typeof(TimeSpan));


        public static readonly PropertyData TestSpendTimeProperty = RegisterProperty("TestSpendTime", typeof(TimeSpan));


        public static readonly PropertyData BonusSpendTimeProperty = RegisterProperty("BonusSpendTime", typeof(TimeSpan));


        public static readonly PropertyData IsMainTimeProperty = RegisterProperty("IsMainTime", typeof(bool), false);


        public static readonly PropertyData IsBonusTimeProperty = RegisterProperty("IsBonusTime", typeof(bool), false);


        public static readonly PropertyData IsEndTestProperty = RegisterProperty("IsEndTest", typeof(bool), false);


        public static readonly PropertyData IsSpendedBonusTimeVisibleProperty = RegisterProperty("IsSpendedBonusTimeVisible", typeof(bool), false);


        public static readonly PropertyData AcceptedErrorsProperty = RegisterProperty("AcceptedErrors", typeof(int));


        public static readonly PropertyData IsEnabledProperty = RegisterProperty("IsEnabled", typeof(bool));


        public static readonly PropertyData ReexaminationStringProperty = RegisterProperty("ReexaminationString", typeof(string));


        public static readonly PropertyData IsTestRequiredProperty = RegisterProperty("IsTestRequired", typeof(bool), false,
            (sender, args) =>
            {
                var testViewModel = sender as TestViewModel;

                if (testViewModel == null || args == null)
                    return;

                var testRequiredIsEnabled = (bool)args.NewValue;
            });


        public static readonly PropertyData IsSavedProperty = RegisterProperty("IsSaved", typeof(bool));


        public static readonly PropertyData TestModelProperty = RegisterProperty("TestModel", typeof(TestModel));


        /// <summary>
        /// Records when the last timeout push to the client finished. UpdateClientTimer compares it
        /// against a 30-second window, and OnClient_ResetTimeoutRequest sets it to
        /// DateTime.MinValue.
        /// </summary>
        private DateTime _lastCliUpDateTime = DateTime.Now;
        /// <summary>
        /// Set while a timeout push to the client is in flight and reset in that push's finally
        /// block; UpdateClientTimer polls it with Wait(0), which never blocks.
        /// </summary>
        private readonly ManualResetEventSlim _clientTimeoutUpdatingFlag = new ManualResetEventSlim(false);
        /// <summary>
        /// Backing value for TestingTimeout; the setter keeps it at zero or above, and
        /// OnPropertyChanged subtracts it from the configured test time to get TestSpendTime.
        /// </summary>
        private TimeSpan _timeOut = TimeSpan.Zero;
        private DateTime _startTime = DateTime.Now;
        /// <summary>
        /// Guards the snapshot TestSave takes of the bonus ticket, student, exam and bonus timeout
        /// before the potentially slow save call runs outside the lock.
        /// </summary>
        private readonly object _syncRoot = new object();
        #endregion

        #region Fsm
        /// <summary>
        /// The ExamStartedState* members are substates nested under ExamStartedState by
        /// DefineHierarchyOn, one for each client testing status reached during an exam.
        /// </summary>
        public enum EContextStates
        {
            InitialState,
            NoConnectionState,
            InitializedContextState,
            StudentSelectedState,
            ExamStartedState,
            ExamStoppedState,

            ExamStartedStateFail,
            ExamStartedStateNone,
            ExamStartedStateProcessingTicket,
            ExamStartedStateProcessingTicketBonus,
            ExamStartedStateSuccess,
            ExamStartedStateViewErrors,
            ExamStartedStateViewInfo,
            ExamStartedStateWaitIsItYou,
            ExamStartedStateTryMore
        }

        /// <summary>
        /// The ClientTestingStatus* members mirror the client's ClientTestingStatus values one to
        /// one through the two dictionaries above; the first seven are lifecycle events raised by
        /// this view model.
        /// </summary>
        public enum EEvents
        {
            InitializedEvent,
            LostConnectionEvent,
            EstablishConnectionEvent,
            StudentSelectedEvent,
            ExamStartedEvent,
            ExamEndEvent,
            ExamStoppedEvent,

            ClientTestingStatusFail,
            ClientTestingStatusNone,
            ClientTestingStatusProcessingTicket,
            ClientTestingStatusProcessingTicketBonus,
            ClientTestingStatusSuccess,
            ClientTestingStatusViewErrors,
            ClientTestingStatusViewInfo,
            ClientTestingStatusWaitIsItYou,
            ClientTestingStatusTryMore
        }


        /// <summary>
        /// Machine extension that writes a debug line for every state switch and every fired event,
        /// tagged with the client name passed in by InitializeFsm.
        /// </summary>
        public class StateMachineLogExtension : ExtensionBase<EContextStates, EEvents>
        {
            private readonly string _name;

            private NLog.ILogger Logger = LogManager.GetCurrentClassLogger();

            public StateMachineLogExtension(string name)
            {
                _name = name;
            }

            public override void SwitchedState(IStateMachineInformation<EContextStates, EEvents> stateMachine, IState<EContextStates, EEvents> oldState, IState<EContextStates, EEvents> newState)
            {
                Logger.Debug($"[Client {_name}] move from {oldState} to {newState}");

                base.SwitchedState(stateMachine, oldState, newState);
            }

            public override void FiringEvent(IStateMachineInformation<EContextStates, EEvents> stateMachine, ref EEvents eventId, ref object[] eventArguments)
            {
                // The base call runs before logging, and eventId is passed by reference, so the
                // log shows the event id as it stands after the base handling.
                base.FiringEvent(stateMachine, ref eventId, ref eventArguments);

                Logger.Debug($"[Client {_name}] current state {stateMachine.CurrentStateId} firing event {eventId}");
            }
        }

        /// <summary>
        /// Declares all transitions, the exam substate hierarchy, and the entry and exit actions,
        /// then attaches the log extension and starts the machine. Starting it runs InitialState's
        /// entry action, which dereferences ClientViewModel and reads Name. For this reason the
        /// constructor calls this method only after ClientViewModel and the settings view model are
        /// assigned.
        /// </summary>
        private void InitializeFsm()
        {
            Logger.Debug("InitializeFsm");
            // The two guards are complementary, so exactly one applies. If a student is picked
            // while the settings already allow a start, the machine goes straight to
            // InitializedContextState. Otherwise it parks in StudentSelectedState until
            // InitializedEvent arrives from the settings callback.
            _fsm.In(EContextStates.InitialState)
                .On(EEvents.InitializedEvent).Goto(EContextStates.InitializedContextState)
                .On(EEvents.StudentSelectedEvent).If(() => GimsClientTestSettingsViewModel.CanStartTest).Goto(EContextStates.InitializedContextState)
                .If(() => !GimsClientTestSettingsViewModel.CanStartTest).Goto(EContextStates.StudentSelectedState);

            _fsm.In(EContextStates.StudentSelectedState)
                .On(EEvents.InitializedEvent).Goto(EContextStates.InitializedContextState);

            _fsm.In(EContextStates.InitializedContextState)
                .On(EEvents.ExamStartedEvent).Goto(EContextStates.ExamStartedState);

            // Connection loss is declared on these four states. Exam substates have no
            // LostConnectionEvent of their own, so the event reaches them through their superstate
            // ExamStartedState, as hierarchical transitions are inherited by nested states.
            _fsm.In(EContextStates.InitialState)
                .On(EEvents.LostConnectionEvent).Goto(EContextStates.NoConnectionState);
            _fsm.In(EContextStates.StudentSelectedState)
                .On(EEvents.LostConnectionEvent).Goto(EContextStates.NoConnectionState);
            _fsm.In(EContextStates.InitializedContextState)
                .On(EEvents.LostConnectionEvent).Goto(EContextStates.NoConnectionState);
            _fsm.In(EContextStates.ExamStartedState)
                .On(EEvents.LostConnectionEvent).Goto(EContextStates.NoConnectionState);

            // Reconnecting always lands in InitializedContextState rather than the state held
            // before the loss, so an interrupted session resumes from the ready state with its
            // controls re-enabled.
            _fsm.In(EContextStates.NoConnectionState)
                .On(EEvents.EstablishConnectionEvent).Goto(EContextStates.InitializedContextState);

            // Entry into the exam begins in None. From there the client's report of the info
            // screen or the identity check moves the substate on, and ExamStoppedEvent returns the
            // slot to the ready state.
            _fsm.In(EContextStates.ExamStartedStateNone)
                .On(EEvents.ClientTestingStatusViewInfo).Goto(EContextStates.ExamStartedStateViewInfo)
                .On(EEvents.ClientTestingStatusWaitIsItYou).Goto(EContextStates.ExamStartedStateWaitIsItYou)
                .On(EEvents.ExamStoppedEvent).Goto(EContextStates.InitializedContextState);

            _fsm.In(EContextStates.ExamStartedStateWaitIsItYou)
                .On(EEvents.ClientTestingStatusNone).Goto(EContextStates.InitializedContextState)
                .On(EEvents.ClientTestingStatusViewInfo).Goto(EContextStates.ExamStartedStateViewInfo);

            _fsm.In(EContextStates.ExamStartedStateViewInfo)
                .On(EEvents.ClientTestingStatusProcessingTicket).Goto(EContextStates.ExamStartedStateProcessingTicket)
                .On(EEvents.ExamStoppedEvent).Goto(EContextStates.InitializedContextState);

            // While a ticket is being answered, the client's outcome picks the branch. Success and
            // Fail end the attempt, a bonus status starts the bonus ticket, and TryMore waits for
            // the bonus ticket to begin.
            _fsm.In(EContextStates.ExamStartedStateProcessingTicket)
                .On(EEvents.ClientTestingStatusSuccess).Goto(EContextStates.ExamStartedStateSuccess)
                .On(EEvents.ClientTestingStatusFail).Goto(EContextStates.ExamStartedStateFail)
                .On(EEvents.ExamStoppedEvent).Goto(EContextStates.InitializedContextState)
                .On(EEvents.ClientTestingStatusProcessingTicketBonus).Goto(EContextStates.ExamStartedStateProcessingTicketBonus)
                .On(EEvents.ClientTestingStatusTryMore).Goto(EContextStates.ExamStartedStateTryMore);

            // From Fail, ExamStartedEvent re-enters ExamStartedState, which (with no history)
            // starts again at ExamStartedStateNone and so resets timeouts and clears the client's
            // ticket data.
            _fsm.In(EContextStates.ExamStartedStateFail)
                .On(EEvents.ClientTestingStatusViewErrors).Goto(EContextStates.ExamStartedStateViewErrors)
                .On(EEvents.ClientTestingStatusNone).Goto(EContextStates.ExamStartedStateNone)
                .On(EEvents.ExamStartedEvent).Goto(EContextStates.ExamStartedState)
                .On(EEvents.ExamStoppedEvent).Goto(EContextStates.InitializedContextState);

            _fsm.In(EContextStates.ExamStartedStateSuccess)
                .On(EEvents.ClientTestingStatusViewErrors).Goto(EContextStates.ExamStartedStateViewErrors)
                .On(EEvents.ClientTestingStatusNone).Goto(EContextStates.ExamStartedStateNone)
                .On(EEvents.ExamStoppedEvent).Goto(EContextStates.InitializedContextState);

            _fsm.In(EContextStates.ExamStartedStateViewErrors)
                .On(EEvents.ExamStoppedEvent).Goto(EContextStates.InitializedContextState);

            _fsm.In(EContextStates.ExamStartedStateProcessingTicketBonus)
                .On(EEvents.ClientTestingStatusSuccess).Goto(EContextStates.ExamStartedStateSuccess)
                .On(EEvents.ClientTestingStatusFail).Goto(EContextStates.ExamStartedStateFail)
                .On(EEvents.ExamStoppedEvent).Goto(EContextStates.InitializedContextState);

            _fsm.In(EContextStates.ExamStartedStateTryMore)
                .On(EEvents.ClientTestingStatusProcessingTicketBonus).Goto(EContextStates.ExamStartedStateProcessingTicketBonus);

            // ExamStartedState becomes the superstate with ExamStartedStateNone as its initial
            // substate. HistoryType.None means every entry begins at None rather than the last
            // active substate, so ExamStartedEvent runs ExamStartedState's entry action followed
            // by None's.
            _fsm.DefineHierarchyOn(
                    EContextStates.ExamStartedState,
                    EContextStates.ExamStartedStateNone,
                    HistoryType.None,
                    EContextStates.ExamStartedStateNone,
                    EContextStates.ExamStartedStateFail,
                    EContextStates.ExamStartedStateProcessingTicket,
                    EContextStates.ExamStartedStateTryMore,
                    EContextStates.ExamStartedStateProcessingTicketBonus,
                    EContextStates.ExamStartedStateSuccess,
                    EContextStates.ExamStartedStateViewErrors,
                    EContextStates.ExamStartedStateViewInfo,
                    EContextStates.ExamStartedStateWaitIsItYou
            );

#pragma warning disable IDE0200 // Удалите ненужные лямбда-выражения
            // Entry to InitialState closes any running question set and returns the slot to an
            // enabled, connected, Ready, non-interruptible state with no ticket request pending.
            _fsm.In(EContextStates.InitialState)
                .ExecuteOnEntry(() =>
                {
                    if (TestProcessControlViewModel != null)
                        TestProcessControlViewModel.CloseViewModelAsync(true);
                    TestProcessControlViewModel = null;
                    IsEnabled = true;
                    CanInterrupt = false;
                    ClientViewModel.IsConnected = true;
                    ClientViewModel.ClientStatus = ClientStatus.Ready;
                    IsTestRequired = false;
                });

            _fsm.In(EContextStates.NoConnectionState)
               .ExecuteOnEntry(() =>
               {
                   ClientViewModel.ClientStatus = ClientStatus.RecoveryConnection;
               });

            // Besides returning to Ready, this entry clears IsSaved, so the next attempt's
            // TestSave call can write a new result.
            _fsm.In(EContextStates.InitializedContextState)
                .ExecuteOnEntry(() =>
                {
                    if (TestProcessControlViewModel != null)
                        TestProcessControlViewModel.CloseViewModelAsync(true);
                    TestProcessControlViewModel = null;
                    IsEnabled = true;
                    IsSaved = false;
                    CanInterrupt = false;
                    ClientViewModel.IsConnected = true;
                    ClientViewModel.ClientStatus = ClientStatus.Ready;

                });

            _fsm.In(EContextStates.StudentSelectedState)
                .ExecuteOnEntry(() =>
                {
                    if (TestProcessControlViewModel != null)
                        TestProcessControlViewModel.CloseViewModelAsync(true);
                    TestProcessControlViewModel = null;
                    IsEnabled = true;
                    CanInterrupt = false;
                    ClientViewModel.IsConnected = true;
                    ClientViewModel.ClientStatus = ClientStatus.Ready;
                });

            // Closes the running question set and marks the client as disconnected and Off; the
            // slot stays enabled so the instructor can still act on it.
            _fsm.In(EContextStates.NoConnectionState)
                .ExecuteOnEntry(() =>
                {
                    if (TestProcessControlViewModel != null)
                        TestProcessControlViewModel.CloseViewModelAsync(true);
                    TestProcessControlViewModel = null;
                    IsEnabled = true;
                    ClientViewModel.IsConnected = false;
                    IsTestRequired = false;
                    ClientViewModel.ClientStatus = ClientStatus.Off;
                });

            // Records when the exam started and clears any pending ticket request. This runs
            // before ExamStartedStateNone's entry action, which hierarchical entry always triggers
            // next.
            _fsm.In(EContextStates.ExamStartedState)
                .ExecuteOnEntry(() =>
                {
                    IsEnabled = false;
                    _startTime = DateTime.Now;
                    IsTestRequired = false;
                });

            // Runs at the start of every attempt. It reloads the configured test time and clears
            // the client's ticket, block list and bonus ticket, so nothing from a previous attempt
            // is reused by the ticket factories or by TestSave.
            _fsm.In(EContextStates.ExamStartedStateNone)
                .ExecuteOnEntry(() =>
                {
                    ResetTimeOuts();

                    var client = NetExamClientManager.GetClient(Name);
                    if (client != null)
                    {
                        client.Ticket = null;
                        client.Blocks = new List<int>();
                        client.TicketBonus = null;
                    }

                    if (TestProcessControlViewModel != null)
                    {
                        Logger.Debug($"In ExamStartedStateNone {TestProcessControlViewModel}");
                        TestProcessControlViewModel.CloseViewModelAsync(true);
                    }

                    CanInterrupt = false;
                    TestProcessControlViewModel = null;
                    IsEnabled = true;
                    IsSaved = false;
                    ClientViewModel.IsConnected = true;
                    ClientViewModel.ClientStatus = ClientStatus.Ready;
                    IsTestRequired = false;
                });

            // A missing ticket throws, is logged and rethrown out of the Fire call. Otherwise both
            // countdowns stop, the end-of-test flags are set, and the result is saved as failed
            // unless it was already saved.
            _fsm.In(EContextStates.ExamStartedStateFail)
                .ExecuteOnEntry(() =>
                {
                    try
                    {
                        if (NetExamClientManager.GetClient(Name).Ticket == null)
                            throw new Exception("Ticket is null!");

                        StopBonusTimeOut();

                        StopTimeOut();

                        ClientViewModel.ClientStatus = ClientStatus.Fail;

                        IsMainTime = false;
                        IsBonusTime = false;
                        IsEndTest = true;

                        if (!IsSaved)
                        {
                            TestSave(false);
                        }
                    }
                    catch (Exception exp)
                    {
                        Logger.Error(exp);
                        throw;
                    }
                });

            // A missing ticket only logs a warning here. The main countdown starts on entry and
            // the exit action stops it, so leaving for any outcome freezes the remaining time at
            // that moment.
            _fsm.In(EContextStates.ExamStartedStateProcessingTicket)
                .ExecuteOnEntry(() =>
                {
                    if (NetExamClientManager.GetClient(Name).Ticket == null)
                        Logger.Warn("############### ProcessingTicket status: Client.Ticket is null!");

                    StartTimeOut();
                    IsMainTime = true;
                    ClientViewModel.ClientStatus = ClientStatus.ProcessingTicket;
                })
                .ExecuteOnExit(StopTimeOut);

            _fsm.In(EContextStates.ExamStartedStateTryMore)
                .ExecuteOnEntry(StopTimeOut);

            // StopTimeOut must run before StartBonusTimeOut because both work on the shared _timer
            // and _watch. Stopping afterwards would disable the freshly created bonus timer
            // instead of the main one. The exit action stops the bonus countdown.
            _fsm.In(EContextStates.ExamStartedStateProcessingTicketBonus)
                .ExecuteOnEntry(() =>
                {
                    if (NetExamClientManager.GetClient(Name).Ticket == null)
                        throw new Exception("Ticket is null!");

                    StopTimeOut();
                    IsMainTime = false;
                    IsBonusTime = true;
                    StartBonusTimeOut();
                    ClientViewModel.ClientStatus = ClientStatus.ProcessingTicketBonus;
                })
                .ExecuteOnExit(StopBonusTimeOut);

            // Stops the main countdown, sets the end-of-test flags and saves a passed result,
            // unless IsSaved shows the attempt was already written.
            _fsm.In(EContextStates.ExamStartedStateSuccess)
                .ExecuteOnEntry(() =>
                {
                    if (NetExamClientManager.GetClient(Name).Ticket == null)
                        throw new Exception("Ticket is null!");

                    StopTimeOut();

                    ClientViewModel.ClientStatus = ClientStatus.Success;

                    IsMainTime = false;
                    IsBonusTime = false;
                    IsEndTest = true;

                    if (!IsSaved)
                    {
                        TestSave(true);
                    }
                });

            _fsm.In(EContextStates.ExamStartedStateViewErrors)
                .ExecuteOnEntry(StopTimeOut);

            _fsm.In(EContextStates.ExamStartedStateWaitIsItYou)
                .ExecuteOnEntry(() =>
                {
                    ClientViewModel.ClientStatus = ClientStatus.WaitIsItYou;
                });

            // Builds the question set from the current settings with the generator matching them.
            // It keeps the test name for the ticket factory and creates
            // TestProcessControlViewModel, which TicketFactory and BonusTicketFactory read. A
            // ticket requested before this state is reached gets an empty contract.
            _fsm.In(EContextStates.ExamStartedStateViewInfo)
                .ExecuteOnEntry(() =>
                {
                    IsMainTime = true;

                    ClientViewModel.ClientStatus = ClientStatus.ViewInfo;

                    var settings = GimsClientTestSettingsViewModel.GetTestSettings();

                    var generator = _testGeneratorFactory.GetGenerator(settings);

                    var blocks = generator.GenerateTest(settings);

                    _testName = generator.GetTestName(settings);

                    TestProcessControlViewModel = new TestProcessControlViewModel(blocks, settings.SelectedTestingType.Type, settings.IsShuffleQuestions);
                });

            // The extension is tagged with Name, which reads ClientViewModel.Name, so
            // ClientViewModel must already be set at this point.
            _fsm.AddExtension(new StateMachineLogExtension(Name));
#pragma warning restore IDE0200 // Удалите ненужные лямбда-выражения

            // Initialize only selects the start state; Start enters it, running InitialState's
            // entry action immediately on the constructing thread.
            _fsm.Initialize(EContextStates.InitialState);
            _fsm.Start();
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TestViewModel"/> class.
        /// </summary>
        protected TestViewModel()
        {
            // Sets up nothing beyond logging: the service fields stay null and InitializeFsm is
            // not called, so commands and state handling have nothing to work with on such an
            // instance.
            Logger.Debug("TestViewModel");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestViewModel"/> class.
        /// </summary>
        /// <param name="testModel">The test model.</param>
        /// <param name="gimsClientTestSettingsViewModel">The client test settings model.</param>
        public TestViewModel(TestModel testModel,
            ClientTestSettingsBaseViewModel gimsClientTestSettingsViewModel,
            StudentControlModel studentControlModel,
            ITestGeneratorFactory testGeneratorFactory,
            TestControlModel testControlModel,
            IInstructorService instructorService,
            IStudentCategoryService studentCategoryService,
            ITicketCategoryService ticketCategoryService,
            DbQuestionService dbQuestionService,
            IExamService examService,
            IMsgWindowService msgWindowService,
            ITicketDetailsService ticketDetailsService,
            ILocalizationService localizationService)
        {
            // Only these four arguments are checked. Evaluating testModel.ClientModel also
            // dereferences testModel, and the remaining services are stored as given, so a null
            // one fails only when first used.
            Argument.IsNotNull(() => testModel.ClientModel);
            Argument.IsNotNull(() => testModel.ClientModel.ID);
            Argument.IsNotNull(() => gimsClientTestSettingsViewModel);
            Argument.IsNotNull(() => studentControlModel);

            TestModel = testModel;
            _studentControlModel = studentControlModel;
            _testGeneratorFactory = testGeneratorFactory;
            _testControlModel = testControlModel;
            _instructorService = instructorService;
            _studentCategoryService = studentCategoryService;
            _ticketCategoryService = ticketCategoryService;
            _examService = examService;
            _msgWindowService = msgWindowService;
            _ticketDetailsService = ticketDetailsService;
            _localizationService = localizationService;

            GimsClientTestSettingsViewModel = gimsClientTestSettingsViewModel;

            Logger.Debug("TestViewModel " + TestModel.ClientModel.ID);

            // Catel's TypeFactory passes the client model to the ClientViewModel constructor and
            // resolves any further constructor parameters from the service locator.
            ClientViewModel = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<ClientViewModel>(testModel.ClientModel);

            UpdateStudentList();

            // The broadcast event is static and holds a strong reference to this instance until
            // OnClosingAsync removes the handler.
            NetExamClient.BroadcastClientTestingStatusChanged += NetExamClient_BroadcastClientTestingStatusChanged;

            // Weak subscriptions keep the settings view model, the test model and the shared
            // student collection from holding this view model alive. The handlers are static and
            // receive the instance as their first argument.
            WeakEventListener<TestViewModel, ClientTestSettingsBaseViewModel, EventArgs>.SubscribeToWeakEvent(this, GimsClientTestSettingsViewModel, nameof(GimsClientTestSettingsViewModel.PropertyChanged),
                (WeakEventListener<TestViewModel, ClientTestSettingsBaseViewModel, EventArgs>.OpenInstanceHandler)OnClientTestSettingsPropertyChanged);

            WeakEventListener<TestViewModel, TestModel, EventArgs>.SubscribeToWeakEvent(this, TestModel, nameof(TestModel.PropertyChanged),
                (WeakEventListener<TestViewModel, TestModel, EventArgs>.OpenInstanceHandler)OnTestModelPropertyChanged);

            WeakEventListener<TestViewModel, FastObservableCollection<StudentModel>, EventArgs>.SubscribeToWeakEvent(this, _studentControlModel.StudentCollection, nameof(_studentControlModel.StudentCollection.CollectionChanged),
                (WeakEventListener<TestViewModel, FastObservableCollection<StudentModel>, EventArgs>.OpenInstanceHandler)OnStudentListPropertyChanged);

            // The machine is configured last because InitialState's entry action needs
            // ClientViewModel, which is created above.
            InitializeFsm();

        }

        /// <summary>
        /// Only TurnOffClientPC changing to true acts here, closing this view model.
        /// TurnoffClientPC sets that flag on every slot that shares the switched-off PC.
        /// </summary>
        private static void OnTestModelPropertyChanged(TestViewModel vm, object sender, EventArgs e)
        {
            var args = e as AdvancedPropertyChangedEventArgs;
            if (args == null)
                return;

            if (args.PropertyName == TestModel.TurnOffClientPCProperty.Name)
            {
                if ((bool)args.NewValue == true)
                {
                    vm.CloseViewModelAsync(true);
                }
            }
        }

        /// <summary>
        /// Any change to the shared student collection (add, remove or reset) triggers a full
        /// resynchronization of this slot's StudentsList.
        /// </summary>
        private static void OnStudentListPropertyChanged(TestViewModel vm, object sender, EventArgs e)
        {
            vm.UpdateStudentList();
        }

        private static void OnClientTestSettingsPropertyChanged(TestViewModel vm, object sender, EventArgs e)
        {
            vm.RaisePropertyChanged(() => vm.GimsClientTestSettingsViewModel);
        }

        #endregion

        /// <summary>
        /// The client ID doubles as this slot's key: it is passed to NetExamClientManager.GetClient
        /// and compared with client.ID in every client event handler.
        /// </summary>
        public string Name
        {
            get { return ClientViewModel.Name; }
        }


        public ClientTestSettingsBaseViewModel GimsClientTestSettingsViewModel
        {
            get { return GetValue<ClientTestSettingsBaseViewModel>(GimsClientTestSettingsViewModelProperty); }
            set { SetValue(GimsClientTestSettingsViewModelProperty, value); }
        }


        public TestProcessControlViewModel TestProcessControlViewModel
        {
            get { return GetValue<TestProcessControlViewModel>(TestProcessControlViewModelProperty); }
            set { SetValue(TestProcessControlViewModelProperty, value); }
        }


        public ClientViewModel ClientViewModel
        {
            get { return GetValue<ClientViewModel>(ClientViewModelProperty); }
            set { SetValue(ClientViewModelProperty, value); }
        }


        public StudentViewModel StudentViewModel
        {
            get { return GetValue<StudentViewModel>(StudentViewModelProperty); }
            set { SetValue(StudentViewModelProperty, value); }
        }


        public FastObservableCollection<StudentViewModel> StudentsList
        {
            get { return GetValue<FastObservableCollection<StudentViewModel>>(StudentsListProperty); }
            set { SetValue(StudentsListProperty, value); }
        }


        public bool IsReexamination
        {
            get { return GetValue<bool>(IsReexaminationProperty); }
            set { SetValue(IsReexaminationProperty, value); }
        }


        /// <summary>
        /// Catel copies this value to TestModel.CanInterrupt, so other parts that hold only the
        /// model see whether this slot can currently be stopped.
        /// </summary>
        [ViewModelToModel(nameof(TestModel))]
        public bool CanInterrupt
        {
            get { return GetValue<bool>(CanInterruptProperty); }
            set { SetValue(CanInterruptProperty, value); }
        }

        public bool IsTicketRequestVisible
        {
            get { return GetValue<bool>(IsTicketRequestVisibleProperty); }
            set { SetValue(IsTicketRequestVisibleProperty, value); }
        }

        public TimeSpan BonusTimeOut
        {
            get { return GetValue<TimeSpan>(BonusTimeOutProperty); }
            set { SetValue(BonusTimeOutProperty, value); }
        }

        /// <summary>
        /// Тест выполняется
        /// </summary>
        public TimeSpan TestingTimeout
        {
            // The getter returns _timeOut rather than the stored property value. It forces zero
            // whenever no client with this Name is registered, so a vanished client shows no
            // remaining time.
            get
            {
                if (NetExamClientManager.GetClient(Name) == null)
                    _timeOut = TimeSpan.Zero;

                return _timeOut;
            }
            set
            {
                // Negative values are clamped, so a tick that overshoots to minus three seconds
                // stores zero. SetValue then raises a change that OnPropertyChanged turns into
                // TestSpendTime.
                _timeOut = value < TimeSpan.Zero ? TimeSpan.Zero : value;
                SetValue(TestingTimeoutProperty, _timeOut);
            }
        }


        public TimeSpan TestSpendTime
        {
            get { return GetValue<TimeSpan>(TestSpendTimeProperty); }
            set { SetValue(TestSpendTimeProperty, value); }
        }


        public TimeSpan BonusSpendTime
        {
            get { return GetValue<TimeSpan>(BonusSpendTimeProperty); }
            set { SetValue(BonusSpendTimeProperty, value); }
        }


        public bool IsMainTime
        {
            get { return GetValue<bool>(IsMainTimeProperty); }
            set { SetValue(IsMainTimeProperty, value); }
        }


        public bool IsBonusTime
        {
            get { return GetValue<bool>(IsBonusTimeProperty); }
            set { SetValue(IsBonusTimeProperty, value); }
        }


        public bool IsEndTest
        {
            get { return GetValue<bool>(IsEndTestProperty); }
            set { SetValue(IsEndTestProperty, value); }
        }


        public bool IsSpendedBonusTimeVisible
        {
            get { return GetValue<bool>(IsSpendedBonusTimeVisibleProperty); }
            set { SetValue(IsSpendedBonusTimeVisibleProperty, value); }
        }


        public int AcceptedErrors
        {
            get { return GetValue<int>(AcceptedErrorsProperty); }
            set { SetValue(AcceptedErrorsProperty, value); }
        }


        /// <summary>
        /// Catel copies this value to TestModel.IsEnabled. ActionStart on another slot reads it
        /// from the shared test list to detect a student already sitting at a running slot.
        /// </summary>
        [ViewModelToModel(nameof(TestModel))]
        public bool IsEnabled
        {
            get { return GetValue<bool>(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public string ReexaminationString
        {
            get { return ""; }
        }

        public bool IsTestRequired
        {
            get { return GetValue<bool>(IsTestRequiredProperty); }
            set { SetValue(IsTestRequiredProperty, value); }
        }


        public bool IsSaved
        {
            get { return GetValue<bool>(IsSavedProperty); }
            set { SetValue(IsSavedProperty, value); }
        }


        /// <summary>
        /// Marks TestModel as the Catel model behind the ViewModelToModel properties; the private
        /// setter is used only by the constructor.
        /// </summary>
        [Model]
        public TestModel TestModel
        {
            get { return GetValue<TestModel>(TestModelProperty); }
            private set { SetValue(TestModelProperty, value); }
        }

        #region Command
        private TaskCommand _startCommand;
        public TaskCommand StartCommand
        {
            get
            {
                // The command is created lazily on first access; Catel queries CanStart to enable
                // or disable it.
                return _startCommand ?? (_startCommand = new TaskCommand(Start, CanStart));
            }
        }

        bool CanStart()
        {
            // Starting needs settings that allow a start and an enabled slot. IsEnabled goes false
            // while the client reports it is interacting, or when ExamStartedState is entered.
            return GimsClientTestSettingsViewModel.CanStartTest && IsEnabled;
        }

        async Task Start()
        {
            await ActionStart();
        }

        /// <summary>
        /// Checks run in a fixed order: connection, selected student, the same student at another
        /// active slot, then settings validation. The first failing check shows a message and
        /// aborts. forcedStart is passed to ExecuteRegistration, which then leaves the
        /// random-ticket callback unbound.
        /// </summary>
        async Task ActionStart(bool forcedStart = false)
        {
            Logger.Info("Начать (" + Name + ")");

            if (!ClientViewModel.IsConnected)
            {
                Logger.Warn("[Start] ClientViewModel.IsConnected == false");
                _msgWindowService.Show(MessageText.LessonIsNotConnect, type: MsgWindowType.Info);
                return;
            }

            var curStudent = StudentViewModel?.Student;
            if (curStudent == null)
            {
                Logger.Warn("[Start] curStudent == null");
                _msgWindowService.Show(MessageText.LessonSelectStudent, type: MsgWindowType.Info);
                return;
            }

            // Blocks a start when another slot (a different client ID) has the same student ID and
            // is disabled, that is, already running a session with this student.
            if (_testControlModel.TestList.Any(l => l.StudentModel != null && l.StudentModel.Id == curStudent.Id &&
                                                    l.ClientModel.ID != Name && !l.IsEnabled))
            {
                Logger.Warn("[Start] _testControlModel.TestList.Any(l => false)");
                _msgWindowService.Show(MessageText.LessonStudentAlreadyExistInLessons, type: MsgWindowType.Info);
                return;
            }


            // For the user-selected-ticket procedure the user's ticket is processed before
            // validation. If the settings view model is not that concrete type, the
            // null-conditional call is skipped.
            if (GimsClientTestSettingsViewModel.TestProcedure == ETestProcedures.UserSelectedThemeTicketQuestions)
                (GimsClientTestSettingsViewModel as GimsClientTestSettingsViewModel)?.ProcessUserTicket();

            // Validate(true) forces a full validation pass; only the first error is shown, and the
            // start is abandoned while any error remains.
            GimsClientTestSettingsViewModel.Validate(true);
            if (GimsClientTestSettingsViewModel.GetValidationContext().HasErrors)
            {
                Logger.Warn($"[Start] ClientTestSettingsBaseViewModel HasErrors");
                var error = GimsClientTestSettingsViewModel.GetValidationContext().GetErrors().First();
                if (error is FieldValidationResult)
                    RaisePropertyChanged(() => (error as FieldValidationResult).PropertyName);

                _msgWindowService.Show(error.Message, type: MsgWindowType.Info);
                return;
            }


            Logger.Debug("[Start] Came to the SaveChanges");
            // Pending database changes are saved before the client is registered for the new
            // session.
            _examService.SaveChanges();

            Logger.Debug("[Start] Came to the ExecuteRegistration");
            await ExecuteRegistration(forcedStart);
        }
        #endregion

        #region Command
        private Command _editCommand;
        public Command EditCommand
        {
            get
            {
                return _editCommand ?? (_editCommand = new Command(
                    Edit, CanEdit));
            }
        }

        /// <summary>
        /// The edit service is resolved from the Catel service locator on every call rather than
        /// injected; with no student selected, an explanatory message is shown instead.
        /// </summary>
        void Edit()
        {
            if (StudentViewModel != null && StudentViewModel.Student != null)
            {
                ServiceLocator.Default.ResolveType<IEditStudentService>().EditDialogShow(StudentViewModel.Student);
            }
            else
            {
                _msgWindowService.Show(MessageText.LessonSelectStudentForEdit);
            }
        }

        bool CanEdit()
        {
            return true;
        }
        #endregion

        #region Command
        private TaskCommand _stopCommand;
        public TaskCommand StopCommand
        {
            get
            {
                return _stopCommand ?? (_stopCommand = new TaskCommand(
                    Stop,
                    CanStop));
            }
        }

        async Task Stop()
        {
            await ActionStop();
        }

        /// <summary>
        /// In exam mode, a client still on the info screen or identity check gets a shutdown
        /// question. Answering false stops it as incorrect data without saving. Any other answer
        /// saves and stops normally. Otherwise, unless forced, the instructor must confirm with
        /// true. A connected client is then stopped, with a save only for unfinished exam attempts.
        /// </summary>
        async Task ActionStop(bool forceStop = false)
        {
            Logger.Info($"Завершить ({Name}) forced={forceStop}");

            var isLesson = _testControlModel.IsExam;

            var client = NetExamClientManager.GetClient(Name);
            if (client == null)
            {
                Logger.Warn($"[ActionStop] client==null");
                return;
            }

            // With status None nothing is running, so the method returns without prompting the
            // instructor.
            if (client.ClientTestingStatus == ClientTestingStatus.None)
            {
                Logger.Warn($"[ActionStop] client.ClientTestingStatus == ClientTestingStatus.None");
                return;
            }

            if (isLesson && (client.ClientTestingStatus == ClientTestingStatus.WaitIsItYou
                             || client.ClientTestingStatus == ClientTestingStatus.ViewInfo))
            {
                var res = _msgWindowService.Show(_localizationService.GetValueOrDefault("LessonContainer.ShutdownIncorrectData"), type: MsgWindowType.YesNo);

                if (res == false)
                {
                    ShutdownIncorrectData();
                }
                else
                {
                    TestSave(client.ClientTestingStatus == ClientTestingStatus.Success);
                    await SucceedExamAsync();
                }

                Logger.Debug("[ActionStop] exit");
                return;
            }

            if (!forceStop)
            {
                var answer = _msgWindowService.Show(MessageText.LessonStopLesson, type: MsgWindowType.YesNo);
                if (answer != true)
                {
                    Logger.Debug("[ActionStop] exit");
                    return;
                }
            }

            if (ClientViewModel.IsConnected)
            {
                // Outside exam mode, or when the status is Success or None, the session is stopped
                // without saving here, since the Success entry action already saved. In the else
                // branch of exam mode the status is never Success, so TestSave records a failed
                // result, for example when stopping mid-ticket.
                if (!isLesson || (client.ClientTestingStatus == ClientTestingStatus.Success
                                  || client.ClientTestingStatus == ClientTestingStatus.None))
                {
                    await SucceedExamAsync();
                }
                else
                {
                    TestSave(client.ClientTestingStatus == ClientTestingStatus.Success);
                    await SucceedExamAsync();
                }
            }

            Logger.Debug("[ActionStop] exit");
        }

        /// <summary>
        /// StopTest tells the client to stop and fires ExamStoppedEvent. Database changes are then
        /// saved, and the client is told the session finished, in that order.
        /// </summary>
        private async Task SucceedExamAsync()
        {
            Logger.Debug("[SucceedExamAsync] started");

            StopTest();

            Logger.Debug("[SucceedExamAsync] SaveChanges");
            _examService.SaveChanges();

            await SessionFinished();
            Logger.Debug("[SucceedExamAsync] exit");
        }


        /// <summary>
        /// Stop is available only while CanInterrupt is true. ExecuteRegistration sets it in its
        /// finally block, and the ready-state entry actions clear it.
        /// </summary>
        bool CanStop()
        {
            return CanInterrupt;
        }
        #endregion

        #region Command
        private Command _shutdownCommand;
        public Command ShutdownCommand
        {
            get
            {
                return _shutdownCommand ?? (_shutdownCommand = new Command(Shutdown, CanShutdown));
            }
        }

        /// <summary>
        /// Acts only while the test control model is started and the instructor confirms. A
        /// connected, enabled client is asked on a background task to shut down, and the view model
        /// closes whether or not a client was found.
        /// </summary>
        void Shutdown()
        {
            Logger.Info("Shutdown(" + Name + ")");
            if (_testControlModel.IsStarted && _msgWindowService.Show(MessageText.LessonShutdownQuestion, type: MsgWindowType.YesNo) == true)
            {
                if (ClientViewModel.IsConnected && IsEnabled)
                {
                    var Client = NetExamClientManager.GetClient(Name);
                    if (Client != null)
                        Task.Factory.StartNew(Client.RequestShutdown);
                }
                CloseViewModelAsync(true);
            }
        }

        bool CanShutdown()
        {
            return !CanInterrupt;
        }
        #endregion

        #region Command
        private Command _turnoffClientPCCommand;
        public Command TurnoffClientPCCommand
        {
            get
            {
                return _turnoffClientPCCommand ?? (_turnoffClientPCCommand = new Command(TurnoffClientPC, CanTurnoffClientPC));
            }
        }

        /// <summary>
        /// After confirmation, the client is asked to power off its PC. Every test slot whose
        /// client shares that UniquePCIndentifier gets TurnOffClientPC set, which closes those view
        /// models. Other clients on that PC are banned for five seconds, then the PC itself is. Any
        /// exception is only logged.
        /// </summary>
        void TurnoffClientPC()
        {
            Logger.Info("TurnoffClientPC(" + Name + ")");

            if (ClientViewModel.IsConnected)
            {
                if (_msgWindowService.Show(MessageText.LessonShutdownPCPrompt, type: MsgWindowType.YesNo) == true)
                {
                    var Client = NetExamClientManager.GetClient(Name);
                    if (Client != null)
                    {
                        try
                            {
                            Logger.Trace("ShutdownPC: shutdown PC command for " + Client.ID + "/" + Client.UniquePCIndentifier);

                            if (ClientViewModel.IsConnected && IsEnabled)
                            {
                                Logger.Trace("ShutdownPC: about to invoke RPC for the client");
                                Client.RequestShutdownPC();
                                Logger.Trace("ShutdownPC: RPC done!");

                                var uid = Client.UniquePCIndentifier;

                                // flag all usages of this client as OFF
                                foreach (var affectedTestmodel in NetExamClientManager.Clients.Where(x => x.UniquePCIndentifier == uid).Select(x => _testControlModel.TestList.FirstOrDefault(t => t.ClientModel.ID == x.ID)).ToList())
                                {
                                    var affectedClient = affectedTestmodel.ClientModel;
                                    if (affectedClient != null &&
                                        affectedClient.ID != Client.ID)
                                    {
                                        Logger.Trace("ShutdownPC");
                                        NetExamClientManager.BanPC(affectedClient.UniquePCIndentifier, TimeSpan.FromSeconds(5));
                                    }

                                    affectedTestmodel.TurnOffClientPC = true;
                                }

                                Logger.Trace("ShutdownPC: data cleaned up");

                                NetExamClientManager.BanPC(uid, TimeSpan.FromSeconds(5));

                                Logger.Trace("ShutdownPC: client unregistered");
                            }

                            Logger.Trace("ShutdownPC done");
                        }
                        catch (Exception exp)
                        {
                            Logger.Error(exp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turning off the PC is blocked while the session can be interrupted; otherwise
        /// ClientViewModel.CanTurnOff decides, with false when ClientViewModel is null.
        /// </summary>
        bool CanTurnoffClientPC()
        {
            if (CanInterrupt)
                return false;

            return ClientViewModel?.CanTurnOff ?? false;
        }
        #endregion

        /// <summary>
        /// Removes entries whose student left the shared collection and appends view models for
        /// newly added students, sorted by upper-case name. Existing entries keep their place.
        /// Notifications are suspended so the view refreshes once. The selection is restored by
        /// student ID; if that student was removed, FirstOrDefault yields null and clears it.
        /// </summary>
        private void UpdateStudentList()
        {
            Logger.Debug("UpdateStudentList()");

            var selectedStudent = StudentViewModel?.Student.Id;
            using (StudentsList.SuspendChangeNotifications())
            {
                var oldStudentIds = _studentControlModel.StudentCollection.Select(s => s.Id).ToList();

                var removedStudents = StudentsList.Where(s => s.Student != null && !oldStudentIds.Contains(s.Student.Id)).ToList();
                StudentsList.RemoveItems(removedStudents);

                var studentsIds = StudentsList.Where(w => w.Student != null).
                    Select(s => s.Student.Id).ToList();

                StudentsList.AddItems(_studentControlModel.StudentCollection.
                    Where(w => !studentsIds.Contains(w.Id)).
                    OrderBy(s => s.Name.ToUpper()).
                    Select(s => TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<StudentViewModel>(s, _studentControlModel.CurrentGroupId)));
            }

            if (selectedStudent != null)
                StudentViewModel = StudentsList.FirstOrDefault(f => f.Student.Id == selectedStudent);
        }
        #region Implementation of IClientSubscriber

        /// <summary>
        /// ConnectionEvent is fired before the ID check done in _OnClientConnected, so it reaches
        /// the machine for whichever client connected.
        /// </summary>
        public void OnClientConnected(NetExamClient client)
        {
            _fsm.Fire(EEvents.EstablishConnectionEvent);

            Logger.Info("NetExamClientManager_OnClientConnected(" + client.ID + ")!");
            _OnClientConnected(client);
        }

        private void _OnClientConnected(NetExamClient client)
        {
            if (ServiceManager.IsClosing) //чтобы не пересоздавать объекты при закрытии программы. Т. к. при закрытии мы разрываем соединения с клиентами => ClientViewModel.IsConnected = false => пересоздаются IProgress => вылет Dorleria NetExam при закрытии программы
                return;

            if (client == null)
                return;

            if (client.ID == Name)
            {
                // Removing before adding keeps a handler from being attached twice when the same
                // client reconnects.
                client.ResetTimeoutRequest -= OnClient_ResetTimeoutRequest;
                client.ResetTimeoutRequest += OnClient_ResetTimeoutRequest;

                client.OnClientTestingStatusChanged -= OnClientTestingStatusChanged;
                client.OnClientTestingStatusChanged += OnClientTestingStatusChanged;
            }
        }

        /// <summary>
        /// FirePriority places the lost-connection event ahead of events already queued, so it is
        /// handled before any pending status changes.
        /// </summary>
        public void OnClientDisconnected(NetExamClient client)
        {
            _fsm.FirePriority(EEvents.LostConnectionEvent);

            Logger.Info("NetExamClientManager_OnClientDisconnected(" + client.ID + ")!");
            _OnClientDisconnected(client);
        }

        private void _OnClientDisconnected(NetExamClient client)
        {
            Logger.Info("NetExamClientManager_OnClientDisconnect(" + client?.ID + ")!");
            if (client == null)
                return;

            if (ServiceManager.IsClosing)  //чтобы не пересоздавать объекты при закрытии программы. Т. к. при закрытии мы разрываем соединения с клиентами => ClientViewModel.IsConnected = false => пересоздаются IProgress => вылет Dorleria NetExam при закрытии программы
                return;

            if (client.ID == Name)
            {
                // Only the reset-timeout handler is detached for this slot's own client.
                // _OnClientConnected removes and re-adds both handlers on reconnect, so neither is
                // duplicated.
                client.ResetTimeoutRequest -= OnClient_ResetTimeoutRequest;
            }
            else if (client != null && client.UniquePCIndentifier == client.UniquePCIndentifier)
            {
                client.OnClientTestingStatusChanged -= OnClientTestingStatusChanged;
            }
        }

        #endregion

        /// <summary>
        /// The status event may arrive on a service thread. The event is queued asynchronously on
        /// the UI dispatcher because the entry actions update bound properties.
        /// </summary>
        private void OnClientTestingStatusChanged(NetExamClient cli, ClientTestingStatus status)
        {
            Logger.Trace($"OnClientTestingStatusChanged, ({cli.ID}, {status})");

            DispatcherHelper.CurrentDispatcher.BeginInvoke(() => _fsm.Fire(_testingStatusDict[status]));
        }

        /// <summary>
        /// The first tick comes after two seconds, then every second. Each tick subtracts the
        /// stopwatch time since the previous tick, so late ticks do not add drift. For example,
        /// 20:00 becomes about 19:58, then 19:57. At zero the timer disables itself. Every tick
        /// forwards the remaining time through UpdateClientTimer.
        /// </summary>
        private void StartTimeOut()
        {
            Logger.Trace("StartTimeOut(" + Name + ")");

            BonusSpendTime = TimeSpan.Zero;

            _timer = new Timer(2000);
            _watch = new Stopwatch();

            _timer.Elapsed += (s, e) =>
            {
                if (!(s is Timer timer))
                    return;

                timer.Interval = 1000;

                // Invoke is synchronous, so the timer thread waits until the dispatcher has
                // updated TestingTimeout and started the client update.
                DispatcherHelper.CurrentDispatcher.Invoke(() =>
                {
                    var testingTimeout = default(TimeSpan);

                    if (TestingTimeout <= TimeSpan.Zero)
                    {
                        timer.Enabled = false;
                        TestingTimeout = TimeSpan.Zero;

                        testingTimeout = TimeSpan.Zero;
                    }
                    else
                    {
                        TestingTimeout = TestingTimeout.Subtract(_watch.Elapsed);
                        _watch.Restart();

                        testingTimeout = TestingTimeout;
                    }

                    UpdateClientTimer(testingTimeout);
                });
            };

            _timer.Enabled = true;
            _watch.Start();
        }

        /// <summary>
        /// Disables and drops the shared timer and stops the stopwatch; StopBonusTimeOut does the
        /// same, so either one halts whichever countdown is current.
        /// </summary>
        private void StopTimeOut()
        {
            Logger.Trace("StopTimeOut(" + Name + ")");

            if (_timer != null)
            {
                _timer.Enabled = false;
                _timer = null;
            }

            _watch?.Do(w => w.Stop());
        }

        /// <summary>
        /// With no registered client it returns before creating a timer. Otherwise it computes the
        /// bonus time, sends it straight to the client, and counts down with the same two-second
        /// first tick and one-second ticks as the main timer. Each tick sends the value directly
        /// rather than through UpdateClientTimer.
        /// </summary>
        private void StartBonusTimeOut()
        {
            Logger.Trace("StartBonusTimeout(" + Name + ")");

            var client = NetExamClientManager.GetClient(Name);

            if (client == null)
                return;

            BonusTimeOut = GetBonusTicketTimeout();

            client?.Do(x => x.UpdateTimeout(BonusTimeOut));



            _timer = new Timer(2000);
            _watch = new Stopwatch();

            _timer.Elapsed += (s, e) =>
            {
                if (!(s is Timer timer))
                    return;

                timer.Interval = 1000;

                DispatcherHelper.CurrentDispatcher.Invoke(() =>
                {
                    if (BonusTimeOut <= TimeSpan.Zero)
                    {
                        timer.Enabled = false;
                        BonusTimeOut = TimeSpan.Zero;
                    }
                    else
                    {
                        BonusTimeOut = BonusTimeOut.Subtract(_watch.Elapsed);
                        _watch.Restart();
                    }

                    client?.Do(x => x.UpdateTimeout(BonusTimeOut));
                });
            };

            _timer.Enabled = true;
            _watch.Start();
        }

        /// <summary>
        /// Integer division groups the bonus questions in threes. For example, 7 questions give 7 /
        /// 3 = 2, times 5 is 10 minutes, while 2 questions give zero time. Zero is also returned
        /// when the client or its bonus ticket is missing.
        /// </summary>
        private TimeSpan GetBonusTicketTimeout()
        {
            var Client = NetExamClientManager.GetClient(Name);

            if (Client?.TicketBonus != null)
                return TimeSpan.FromMinutes((Client.TicketBonus.Questions.Count / 3) * DEFAULT_BONUS_TIME_OUT);

            return TimeSpan.Zero;
        }

        /// <summary>
        /// Works on the same _timer and _watch as StopTimeOut; it is the exit action of the bonus
        /// substate and also runs on entry to Fail.
        /// </summary>
        private void StopBonusTimeOut()
        {
            Logger.Trace("StopBonusTimeOut(" + Name + ")");
            if (_timer != null)
            {
                _timer.Enabled = false;
                _timer = null;
            }

            _watch?.Do(w => w.Stop());
        }

        /// <summary>
        /// Reloads the configured test minutes, for example 20 into 20:00. When no test timeout is
        /// configured, TestingTimeout keeps its current value; the bonus time is always cleared.
        /// </summary>
        private void ResetTimeOuts()
        {
            Logger.Trace("ResetTimeOuts(" + Name + ")");
            if (GimsClientTestSettingsViewModel.TestTimeout != null)
                TestingTimeout = TimeSpan.FromMinutes((double)GimsClientTestSettingsViewModel.TestTimeout);

            BonusTimeOut = TimeSpan.Zero;
        }

        /// <summary>
        /// Marshals to the UI dispatcher, marks the last push as long ago, and sends the full
        /// configured test time to the client.
        /// </summary>
        private void OnClient_ResetTimeoutRequest(object sender, EventArgs e)
        {
            DispatcherHelper.CurrentDispatcher.BeginInvoke(() =>
            {
                _lastCliUpDateTime = DateTime.MinValue;

                if (GimsClientTestSettingsViewModel.TestTimeout != null)
                    UpdateClientTimer(TimeSpan.FromMinutes((double)GimsClientTestSettingsViewModel.TestTimeout));
            });
        }

        private void UpdateClientTimer(TimeSpan timeoutForClient)
        {
            // A push is sent when no push is in flight, or when one finished less than 30 seconds
            // ago. With the flag clear it always goes out. With the flag set, a push that finished
            // 10 seconds ago allows another, but one that finished 40 seconds ago does not.
            if (!_clientTimeoutUpdatingFlag.Wait(0) || (DateTime.Now - _lastCliUpDateTime).TotalSeconds < 30)
            {
                _clientTimeoutUpdatingFlag.Set();

                var Client = NetExamClientManager.GetClient(Name);

                if (Client == null)
                    return;

                // The remote call runs on the thread pool. A WCF timeout or communication failure
                // logs the error and unregisters the client. The finally block records the finish
                // time and clears the in-flight flag whatever the outcome.
                Task.Factory.StartNew(() => Client.Do(x =>
                {
                    var watchdog = new Timer(2000) { AutoReset = false };

                    watchdog.Start();
                    try
                    {
                        x.UpdateTimeout(timeoutForClient);
                        watchdog.Stop();
                    }
                    catch (TimeoutException exp)
                    {
                        Logger.Error(exp, "NetExamClient[{0}].UpdateClientTimer()", Client.ID);

                        Client.Unregister();
                    }
                    catch (CommunicationException exp)
                    {
                        Logger.Error(exp, "NetExamClient[{0}].UpdateClientTimer()", Client.ID);

                        Client.Unregister();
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
        /// A null client fires the None event. Unlike OnClientTestingStatusChanged, this fires
        /// directly on the calling thread and uses the static map.
        /// </summary>
        public void OnClientUpdate(NetExamClient client)
        {
            Logger.Trace("OnClientUpdate(" + client?.ID);
            _fsm.Fire(client != null ? _testingStatusToEventDict[client.ClientTestingStatus] : EEvents.ClientTestingStatusNone);
        }

        /// <summary>
        /// The broadcast is static and arrives for every client, so only this slot's own client is
        /// considered. The slot is disabled while that client reports it is interacting.
        /// </summary>
        private void NetExamClient_BroadcastClientTestingStatusChanged(NetExamClient client, ClientTestingStatus status)
        {
            if(Name == client?.ID)
                Logger.Info($"NetExamClient_BroadcastClientTestingStatusChanged({client.ID}, status == {status})");
            try
            {
                if (client?.ID == Name)
                {
                    IsEnabled = !client.Return(x => x.IsInteracting, false);
                }
            }
            catch (NullReferenceException exp)
            {
                Logger.Error(exp);
            }
        }

        /// <summary>
        /// Clears the end and bonus flags and sets the test time from the settings. It builds the
        /// client info, installs the ticket factories, and sends the registration request on a
        /// background task. It then binds the ticket callbacks and fires ExamStartedEvent.
        /// CanInterrupt is set in finally, so Stop becomes usable even when a step throws.
        /// </summary>
        public async Task ExecuteRegistration(bool forcedStart = false)
        {
            Logger.Info("ExecuteRegistration " + Name);

            var cli = NetExamClientManager.GetClient(Name);
            if (cli == null)
            {
                Logger.Warn("[ExecuteRegistration] if(cli == null)");
                return;
            }


            IsEndTest = false;
            IsBonusTime = false;
            CanInterrupt = false;


            var testSettings = GimsClientTestSettingsViewModel.GetTestSettings();
            Logger.Debug("ExecuteRegistration {testSettings}", testSettings);

            try
            {
                if (testSettings.TestTimeout != null)
                {
                    TestingTimeout = TimeSpan.FromMinutes((double)testSettings.TestTimeout);
                }
                else
                {
                    Logger.Warn($"[ExecuteRegistration] (ClientTestSettingsBaseViewModel.TestTimeout == null");
                }

                var studentCategoryIndex = StudentViewModel.Student.CategoryType;

                Logger.Debug("[ExecuteRegistration] set clientInfo");

                // The student's category index is used as a key into the category table, and
                // AcceptedErrors.Value throws InvalidOperationException when no value is set.
                // Either failure aborts registration before anything is sent. TestName starts
                // empty and is filled in later by the ticket factory, which captures this object.
                var clientInfo = new ClientInfo
                {
                    ID = Name,
                    StudentId = StudentViewModel.Student.Id,
                    Name = StudentViewModel.Name,
                    TestProcedure = testSettings.TestProcedure,
                    CategoryName = _studentCategoryService.GetStudentCategories()[StudentViewModel.Student.CategoryType],
                    Birthday = StudentViewModel.Birthday,
                    UniqueID = cli.Return(x => x.UniquePCIndentifier, Name),
                    IsExam = _testControlModel.IsExam,
                    ExplicitTicket = !GimsClientTestSettingsViewModel.IsAllTesting,
                    TicketCategory = _ticketCategoryService.GetTicketCategoryNameByStudentCategory(studentCategoryIndex),
                    TimeOut = TestingTimeout,
                    TestName = "",
                    InspectorName = $"{_instructorService.GetCurrentUser().LastName} {_instructorService.GetCurrentUser().FirstName} {_instructorService.GetCurrentUser().MidName}",
                    ShowErrors = testSettings.IsShowResults,
                    AllowAnswerAllQuestion = testSettings.IsIgnoreErrors,
                    IsCanNewTicket = testSettings.IsQueryForNewTest,
                    ErrorCount = testSettings.AcceptedErrors.Value
                };
                // Ticket details are first derived from the settings; TicketFactory recomputes
                // them from the generated block list once the questions exist.
                cli.TicketDetails = _ticketDetailsService.GetTicketDetails(testSettings);

                Logger.Debug($"[ExecuteRegistration] set cli.TickedDetails {cli.TicketDetails}");

                // The client calls this factory when it needs its ticket. The body runs
                // synchronously on the UI dispatcher and returns every question of the generated
                // set as a single block. It returns an empty contract when no question set exists
                // yet.
                cli.TicketFactory = new LambdaFactory<TicketContract>(() =>
                {
                    TicketContract ticketContract = null;

                    DispatcherHelper.CurrentDispatcher.Invoke(() =>
                    {
                        Logger.Debug($"[ExecuteRegistration][cli.BlockFactory] in Dispatcher {TestProcessControlViewModel}");
                        if (TestProcessControlViewModel != null)
                        {
                            cli.TicketDetails = _ticketDetailsService.GetTicketDetails(TestProcessControlViewModel.TestingBlockList);

                            clientInfo.TestName = _testName;

                            ticketContract = new TicketContract
                            {
                                BlockLength = 1,
                                Questions = TestProcessControlViewModel
                                                .GetQuestionContracts()
                                                .ToList()
                            };
                        }
                        else
                        {
                            // Если программа закрыта, то отправляем клиенту пустой ticketContract
                            // чтобы он не ждал данные (тоже самое в перегонератении теста для клиента)
                            Logger.Warn($"Client({clientInfo.Name}), TestProcessControlViewModel == null");
                            ticketContract = new TicketContract();
                        }
                    });

                    Logger.Debug($"[ticketContract] {ticketContract}");

                    return ticketContract;
                });
                Logger.Debug($"[ExecuteRegistration] set cli.TicketFactory {cli.TicketFactory}");

                cli.BonusTicketFactory = new LambdaFactory<TicketContract>(() =>
                {
                    TicketContract ticketContract = null;

                    DispatcherHelper.CurrentDispatcher.Invoke(() =>
                    {
                        Logger.Debug($"[ExecuteRegistration][cli.BonusTicketFactory] in Dispatcher {TestProcessControlViewModel}");
                        if (TestProcessControlViewModel != null)
                        {
                            // A start-ticket question counts as an error when the user missed a
                            // correct answer or picked a wrong one. With answers A and C correct,
                            // choosing A and B gives 2 correct versus 1 correctly chosen, so it is
                            // an error. Choosing exactly A and C is not. A missing ticket yields
                            // an empty list.
                            var generator = _testGeneratorFactory.GetGenerator(testSettings);

                            // Вопросы по которым возникли ошибки при написании стартового билета
                            var errorQuestions = cli.Ticket.Return(x => x.Questions, new List<QuestionContract>())
                                                                .Where(q => q.Answers.Count(a => a.IsCorrect) != q.Answers.Count(a => a.IsCorrect && a.IsUserSelected) || (q.Answers.Count(a => a.IsCorrect && a.IsUserSelected) != q.Answers.Count(a => a.IsUserSelected)))
                                                                .ToList();

                            // The bonus block is numbered one past the existing blocks, and its
                            // questions are then read back by the zero-based index BlockNum - 1.
                            var block = generator
                                    .GenerateBonusTicket(errorQuestions, TestProcessControlViewModel.TestingBlockList.Count + 1);

                            TestProcessControlViewModel.AddBonusQuestions(block, testSettings.SelectedTestingType.Type, testSettings.IsShuffleQuestions);
                            ticketContract = new TicketContract
                            {
                                BlockLength = 1,
                                Questions = TestProcessControlViewModel.GetQuestionContracts(block.BlockNum - 1).ToList()
                            };
                        }
                        else
                        {
                            // Если программа закрыта, то отправляем клиенту пустой ticketContract 
                            // чтобы он не ждал данные (тоже самое в перегонератении теста для клиента) 
                            Logger.Warn($"Client({clientInfo.Name}), TestProcessControlViewModel == null");
                            ticketContract = new TicketContract();
                        }
                    });

                    Logger.Debug($"[ticketContract] {ticketContract}");

                    return ticketContract;
                });
                Logger.Debug($"[ExecuteRegistration] set cli.TicketFactory {cli.TicketFactory}");


                // The registration request runs on the thread pool and is awaited, so the remote
                // call does not block the UI thread.
                await Task.Factory.StartNew(() =>
                    {
                        Logger.Info($"[Server] Registration-> [Client] IsItYou");
                        cli.RequestDataApprovement(clientInfo);
                    }
                );

                cli.TicketRequest = OnTicketRequested;

                // A forced restart leaves RandomTicketRequest as it was, so the callback that
                // triggered the restart is not reassigned mid-flow.
                if (!forcedStart)
                    cli.RandomTicketRequest = OnRandomTicketRequested;

                Logger.Debug("ExecuteRegistration {clientInfo}", clientInfo);


                Logger.Debug($"End TestProcessControlViewModel {TestProcessControlViewModel}");

                // ExamStartedEvent has transitions only from InitializedContextState and
                // ExamStartedStateFail.
                _fsm.Fire(EEvents.ExamStartedEvent);
            }
            finally
            {
                CanInterrupt = true;
            }
        }

        /// <summary>
        /// Asks the client to stop without the incorrect-data flag. A WCF timeout uninitializes the
        /// client and raises the disconnect event, while a communication error is only logged.
        /// ExamStoppedEvent is fired in every case.
        /// </summary>
        private void StopTest()
        {
            Logger.Trace("[StopTest] " + Name);
            if (ClientViewModel.IsConnected)
            {
                var Client = NetExamClientManager.GetClient(Name);
                if (Client != null)
                {
                    try
                    {
                        Client.RequestStopExam(false);
                    }
                    catch (TimeoutException e)
                    {
                        NetExamClientManager.Uninitalize(Client);
                        NetExamClientManager.InvokeOnClientDisconnectEvent(Client);
                        Logger.Error(e);
                    }
                    catch (CommunicationException e)
                    {
                        Logger.Error(e);
                    }
                }
            }

            GC.Collect();

            _fsm.Fire(EEvents.ExamStoppedEvent);

        }

        /// <summary>
        /// Stops the client with the incorrect-data flag and clears its status and ticket data
        /// locally, without saving a result or firing a state machine event; it does nothing when
        /// disconnected or already at None.
        /// </summary>
        internal void ShutdownIncorrectData()
        {
            Logger.Trace("ShutdownIncorrectData" + Name);
            if (ClientViewModel.IsConnected)
            {
                var Client = NetExamClientManager.GetClient(Name);

                if (Client != null && Client.ClientTestingStatus != ClientTestingStatus.None)
                {
                    Client.RequestStopExam(true);

                    Client.ClientTestingStatus = ClientTestingStatus.None;
                    Client.Ticket = null;
                    Client.Blocks = new List<int>();
                    Client.TicketBonus = null;
                    IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Nothing is written when the attempt is already saved or no question set exists. The
        /// total time is bonus spent plus test spent, rounded by ExamService.RoundTimeSpan. IsSaved
        /// takes the service's return value, so a failed save leaves the attempt open for another
        /// call.
        /// </summary>
        public void TestSave(bool testResult)
        {
            Logger.Info("TestSave(" + Name + ")");

            if (IsSaved || TestProcessControlViewModel == null)
                return;

            Student student;
            Exam exam;
            var examTicketCopy = new List<QuestionContract>();
            TimeSpan bonusTimeout;
            lock (_syncRoot)
            {
                // The snapshot is taken under the lock; examTicketCopy is null when the client has
                // no bonus ticket or no bonus questions, and AutoMapper converts the selected
                // student model into a database entity.
                examTicketCopy = NetExamClientManager.GetClient(Name).TicketBonus?.Questions?.ToList();
                student = Mapper.Map<Student>(StudentViewModel.Student);

                exam = _testControlModel.CurrentExam;
                bonusTimeout = BonusTimeOut;
            }

            IsSaved = _examService.SaveTest(
                    student,
                    ExamService.RoundTimeSpan(BonusSpendTime + TestSpendTime),
                    bonusTimeout,
                    exam,
                    TestProcessControlViewModel.GetQuestionContracts().ToList(),
                    examTicketCopy,
                    TestProcessControlViewModel.TestingBlockList,
                    testResult);
        }

        /// <summary>
        /// Returns an already completed task when no client is registered; otherwise the
        /// notification runs on the thread pool and its task is returned for the caller to await.
        /// </summary>
        internal Task SessionFinished()
        {
            Logger.Info("[SessionFinished] (" + Name + ")");

            var client = NetExamClientManager.GetClient(Name);
            if (client == null)
                return Task.FromResult(0);

            return client.With(x => Task.Factory.StartNew(x.NotifySessionFinished));
        }

        /// <summary>
        /// Flags a pending ticket request and beeps only when the client is in the Fail, Success or
        /// ViewInfo status; other statuses ignore the request.
        /// </summary>
        private void OnTicketRequested()
        {
            Logger.Info("OnTicketRequested(" + Name + ")");

            if (ClientViewModel != null)
            {
                if (ClientViewModel.ClientStatus == ClientStatus.Fail
                    || ClientViewModel.ClientStatus == ClientStatus.Success
                    || ClientViewModel.ClientStatus == ClientStatus.ViewInfo)
                {
                    IsTestRequired = true;
                    SystemSounds.Beep.Play();
                }
            }
        }

        /// <summary>
        /// Restarts the session on the UI dispatcher: a forced stop without confirmation, then a
        /// forced start. The forced start leaves RandomTicketRequest unbound, so repeated random
        /// requests do not chain restarts.
        /// </summary>
        private async void OnRandomTicketRequested()
        {
            Logger.Info("OnRandomTicketRequested (" + Name + ")");

            await DispatcherHelper.CurrentDispatcher.Invoke(async () =>
            {
                Logger.Debug("Came to the OnRandomTicketRequested(Name: " + Name + ")");
                await ActionStop(true);
                Logger.Debug("Got over ActionStop forced");
                await ActionStart(true);
                Logger.Debug("Got over ActionStart forced");
            });
        }

        #region Deactivate

        /// <summary>
        /// Detaches the client's status and timeout handlers and the static broadcast handler
        /// before Catel closes the view model; this happens only while a client with this Name is
        /// still registered.
        /// </summary>
        protected override async Task OnClosingAsync()
        {
            var Client = NetExamClientManager.GetClient(Name);
            if (Client != null)
            {
                Client.OnClientTestingStatusChanged -= OnClientTestingStatusChanged;
                Client.ResetTimeoutRequest -= OnClient_ResetTimeoutRequest;
                NetExamClient.BroadcastClientTestingStatusChanged -= NetExamClient_BroadcastClientTestingStatusChanged;
            }

            await base.OnClosingAsync();
        }

        #endregion

        /// <summary>
        /// Keeps the derived times current. For a 10-minute bonus with 7:30 left, BonusSpendTime is
        /// 2:30. For a 20-minute test with 12:00 left, TestSpendTime is 8:00. The spent-bonus
        /// display shows only after the test ends with a nonzero bonus time spent.
        /// </summary>
        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.PropertyName == BonusTimeOutProperty.Name)
            {
                if (GimsClientTestSettingsViewModel.TestTimeout != null)
                    BonusSpendTime = GetBonusTicketTimeout() - BonusTimeOut;
            }

            if (e.PropertyName == TestingTimeoutProperty.Name)
            {
                if (GimsClientTestSettingsViewModel.TestTimeout != null)
                    TestSpendTime = TimeSpan.FromMinutes((double)GimsClientTestSettingsViewModel.TestTimeout) - _timeOut;
            }

            if (e.PropertyName == BonusSpendTimeProperty.Name || e.PropertyName == IsEndTestProperty.Name)
                IsSpendedBonusTimeVisible = IsEndTest && BonusSpendTime != TimeSpan.Zero;
        }
    }
}
