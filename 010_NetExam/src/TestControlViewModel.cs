/*
 * Runs an exam session across connected client machines. Each client known to NetExamClientManager
 * gets one Test in TestList, matched by Test.Name equal to the client ID, and the client events
 * are moved onto the UI dispatcher to register, unregister, refresh or save those entries.
 * Starting a lesson creates and saves an Exam record, then pushes the current exam, ticket and
 * test-type choices from the shared settings view model into every Test. Ending it, after
 * confirmation, stops every Test and clears its student and client ticket data. Students of the
 * selected group can be spread over free connected clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows.Threading;

using Catel;
using Catel.Collections;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Catel.Services;

using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Forms;
using Dorleria.NetExam.Settings;
using Dorleria.NetExam.ViewModels;

using Dorleria.Toolkit.Extensions;

using NetExamService;

using SharedNetExam.WCF;

namespace Dorleria.NetExam.Controls.Tests
{
    public class TestControlViewModel : ViewModelBase
    {
        private readonly IExamSettingsManager _examsSettingsManager;
        /// <summary>
        /// Assigned from TestSettingsViewModelViewModel.Instance at construction; other methods
        /// also read Instance directly.
        /// </summary>
        private readonly TestSettingsViewModelViewModel _settingsViewModel;
        private readonly IDispatcherService _dispatcherService;

        public TestControlViewModel()
        {
            _settingsViewModel = TestSettingsViewModelViewModel.Instance;
            _examsSettingsManager = ServiceLocator.Default.ResolveType<IExamSettingsManager>();
            _dispatcherService = ServiceLocator.Default.ResolveType<IDispatcherService>();

            // Handlers are called on whatever thread raises these events, which is why each one
            // wraps its TestList work in the dispatcher service.
            NetExamClientManager.OnClientConnnect += NetExamClientManager_OnClientConnnect;
            NetExamClientManager.OnClinetDisconnect += NetExamClientManager_OnClientDisconnect;
            NetExamClientManager.OnClientWhoIs += NetExamClientManager_OnClientWhoIs;
            NetExamClientManager.OnClientUpdate += NetExamClientManager_OnClientUpdate;
            NetExamClientManager.OnClientGetNewTicket += NetExamClientManager_OnClientGetNewTicket;
            _settingsViewModel.OnStartClick += SettingsViewModelOnOnStartClick;
        }

        void SettingsViewModelOnOnStartClick()
        {
            // Inner-exam mode starts a Method procedure, otherwise an Exam; settings are applied
            // to all tests because ignoreSettings is false.
            LessonStart(_settingsViewModel.IsInnerExamMode ? ETestProcedures.Method : ETestProcedures.Exam, false);
        }

        public TestSettingsViewModelViewModel TestSettings
        {
            get { return _settingsViewModel; }
        }

        public override string Title
        {
            get { return "TestControl view model."; }
        }

        public TestSettingsViewModelViewModel SettingsViewModel
        {
            get { return _settingsViewModel; }
        }

        /// <summary>
        /// One Test per connected client, kept sorted by the numeric value of Test.Name, which
        /// equals the client ID.
        /// </summary>
        public static readonly PropertyData TestListProperty = RegisterProperty("TestList", typeof(FastObservableCollection<Test>), () => new FastObservableCollection<Test>());

        public FastObservableCollection<Test> TestList
        {
            get { return GetValue<FastObservableCollection<Test>>(TestListProperty); }
            set { SetValue(TestListProperty, value); }
        }

        public static readonly PropertyData CurrentExamProperty = RegisterProperty("CurrentExam", typeof(Exam));

        public Exam CurrentExam
        {
            get { return GetValue<Exam>(CurrentExamProperty); }
            set { SetValue(CurrentExamProperty, value); }
        }

        public static readonly PropertyData TestingDateTimeProperty = RegisterProperty("TestingDateTime", typeof(DateTime));

        public DateTime TestingDateTime
        {
            get { return GetValue<DateTime>(TestingDateTimeProperty); }
            set { SetValue(TestingDateTimeProperty, value); }
        }

        public static readonly PropertyData TicketProperty = RegisterProperty("Ticket", typeof(Ticket));

        public Ticket Ticket
        {
            get { return GetValue<Ticket>(TicketProperty); }
            set { SetValue(TicketProperty, value); }
        }

        public static readonly PropertyData TestProcedureProperty = RegisterProperty("TestProcedure", typeof(ETestProcedures), () => ETestProcedures.Exam);

        public ETestProcedures TestProcedure
        {
            get { return GetValue<ETestProcedures>(TestProcedureProperty); }
            set { SetValue(TestProcedureProperty, value); }
        }

        public static readonly PropertyData IsLessonStartedProperty = RegisterProperty("IsLessonStarted", typeof(bool));

        public bool IsLessonStarted
        {
            get { return GetValue<bool>(IsLessonStartedProperty); }
            set { SetValue(IsLessonStartedProperty, value); }
        }

        private static void IsLessonStartedIsChanged(object sender, AdvancedPropertyChangedEventArgs advancedPropertyChangedEventArgs)
        {
            var ls = sender as TestControlViewModel;

            Console.WriteLine("Current Lesson state is {0}", ls != null && ls.IsLessonStarted);
        }

        private Command _startLessonCommand;

        public Command StartLessonCommand
        {
            // Created on first access and then reused; CanStartLesson always returns true, so the
            // command is never disabled.
            get { return _startLessonCommand ?? (_startLessonCommand = new Command(StartLesson, CanStartLesson)); }
        }

        private void StartLesson()
        {
            LessonStart(TestProcedure, false);
        }

        private bool CanStartLesson()
        {
            return true;
        }

        private Command<bool> _endSessionCmdCommand;

        public Command<bool> EndSessionCmdCommand
        {
            // The bool parameter is isForcedEnd: true ends the session even when some Test still
            // has IsEnabled false.
            get { return _endSessionCmdCommand ?? (_endSessionCmdCommand = new Command<bool>(EndSessionCmd)); }
        }

        private void EndSessionCmd(bool isForcedEnd)
        {
            EndSession(isForcedEnd);
        }

        private Command _distributeStudentsCmdCommand;

        public Command DistributeStudentsCmdCommand
        {
            get { return _distributeStudentsCmdCommand ?? (_distributeStudentsCmdCommand = new Command(DistributeStudentsCmd, CanDistributeStudentsCmd)); }
        }

        private void DistributeStudentsCmd()
        {
            DistributeStudents();
        }

        private bool CanDistributeStudentsCmd()
        {
            return true;
        }

        /// <summary>
        /// Minutes allowed per ticket question when the limited-time setting is on.
        /// </summary>
        const int MinutesPerQuestion = 2;

        private void NetExamClientManager_OnClientGetNewTicket(NetExamClient client)
        {
            // Unknown or disconnected clients are ignored; the ticket work then runs on the UI
            // dispatcher.
            var test = TestList.FirstOrDefault(l => l.Name == client.ID);
            if (test == null)
                return;

            if (!test.IsConnected)
                return;

            _dispatcherService.Invoke(() =>
            {
                try
                {
                    // A fresh random ticket is generated when random tickets are enabled or
                    // instructor mode is off; otherwise the ticket already set by UpdateTestObject
                    // is kept. Registration runs in both cases.
                    if (TestSettings.IsRandomTicket || !TestSettings.IsInstructorMode)
                    {
                        test.GenerateRandomTicket();
                    }

                    test.ExecuteRegistration();
                }
                catch (NullReferenceException)
                {
                }
            });
        }

        void NetExamClientManager_OnClientUpdate(NetExamClient client)
        {
            _dispatcherService.Invoke(() =>
            {
                var lesson = TestList.FirstOrDefault(l => l.Name == client.ID);
                if (lesson == null)
                {
                    return;
                }

                lesson.OnClientUpdate();

                // При выполнении первой фазы тестирования - при первом завершении сохраняем результат 
                lesson.Client.Do(cli =>
                {
                    // Results are saved only from an opened client whose status has reached
                    // Success or Fail.
                    if (!cli.IsOpened)
                        return;

                    if (cli.ClientTestingStatus != ClientTestingStatus.Success &&
                        cli.ClientTestingStatus != ClientTestingStatus.Fail)
                        return;

                    // IsSaved limits saving to once: later updates with the same Success or Fail
                    // status do nothing.
                    if (!lesson.IsSaved)
                        lesson.Save();
                });
            });
        }

        void NetExamClientManager_OnClientWhoIs(ClientInfo clientInfo)
        {
            _dispatcherService.Invoke(() =>
            {
                var lesson = TestList.FirstOrDefault(l => l.Name == clientInfo.ID);
                if (lesson != null)
                {
                    lesson.IsOk = clientInfo.IsOk;
                }
            });
        }

        void NetExamClientManager_OnClientDisconnect(NetExamClient client)
        {
            // Disconnects are ignored during application shutdown. Otherwise the Test stays in
            // TestList and is only unregistered, so a reconnect with the same ID re-registers it
            // instead of adding a duplicate.
            if (App.Current.IsClosing)
                return;

            _dispatcherService.Invoke(() =>
            {
                var lesson = TestList.FirstOrDefault(l => l.Name == client.ID);
                if (lesson != null)
                {
                    lesson.Unregister();
                }
            });
        }

        void NetExamClientManager_OnClientConnnect(NetExamClient client)
        {
            if (App.Current.IsClosing)
                return;

            _dispatcherService.Invoke(() =>
            {
                // A new ID gets a Test that is registered, added and brought up to date with the
                // current exam and settings before sorting.
                if (TestList.All(l => l.Name != client.ID))
                {
                    var newTest = new Test(client.ID, this);
                    newTest.Register();
                    TestList.Add(newTest);
                    UpdateTestObject(newTest);
                    // IDs are compared as integers, so "10" follows "9". Every client ID must
                    // parse as an int, or int.Parse throws FormatException here.
                    TestList.Sort((l1, l2) => {
                        int l1N = int.Parse(l1.Name);
                        int l2N = int.Parse(l2.Name);
                        return l1N.CompareTo(l2N);
                    });
                }
                else
                {
                    TestList.First(l => l.Name == client.ID).Register();                    
                }
            });
        }

        private void LessonStart(ETestProcedures testProcedure, bool ignoreSettings = false)
        {
            TestProcedure = testProcedure;

            // The ticket comes from the settings and may be null, in which case no time limit is
            // set below.
            Ticket = TestSettingsViewModelViewModel.Instance.Ticket;

            var exam = new Exam
            {
                Id = Guid.NewGuid(),
                Instructor = Database.CurrentUser,
                Metodik = (int)TestProcedure,
                Dt = DateTime.Now
            };

            CurrentExam = exam;

            if (TestSettingsViewModelViewModel.Instance.IsLimitedTime)
            {
                if (Ticket != null)
                {
                    // For example, 12 questions give 12 × 2 = 24 minutes. Without limited time or
                    // a ticket, TimeLimitInMinutes keeps its default.
                    exam.TimeLimitInMinutes = Ticket.Questions.Count * MinutesPerQuestion;
                }
            }

            // Unless errors are ignored, the accepted error count for the selected test type is
            // copied into the exam. A test type with no registered settings throws before the exam
            // is added and saved, though CurrentExam already refers to it.
            if (!_settingsViewModel.IsIgnoreErrors)
            {
                if (_settingsViewModel.TestTypeSelector != null &&
                    _settingsViewModel.TestTypeSelector.SelectedTestType != null)
                {
                    int innerAcceptedErrorsCount;
                    var settings = _examsSettingsManager.GetSettingsByTestTypeId(_settingsViewModel.TestTypeSelector.SelectedTestType.Id);

                    if (settings == null)
                        throw new ArgumentException(string.Format("Not registered ticket test type {0}",
                            _settingsViewModel.TestTypeSelector.SelectedTestType.Name));
                    else
                        innerAcceptedErrorsCount = settings.AcceptedErrorsCount;

                    exam.ErrorCount = innerAcceptedErrorsCount;
                }
            }

            // Saved even when ignoreSettings is true, so the exam record exists before any Test is
            // updated to point at it.
            Database.Entity.Exams.Add(exam);
            Database.Save();

            // With ignoreSettings the tests are left untouched and IsLessonStarted keeps its
            // value; both callers here pass false.
            if (ignoreSettings)
            {
                return;
            }

            // Test.Group is static and therefore shared by every Test. It holds the settings group
            // only in instructor mode; otherwise it is null.
            Test.Group = TestSettingsViewModelViewModel.Instance.IsInstructorMode &&
                             _settingsViewModel.Group != null
                ? _settingsViewModel.Group
                : null;

            foreach (var testItem in TestList)
            {
                UpdateTestObject(testItem);
            }

            // Set last, so the flag is raised only after every Test has received the new exam.
            IsLessonStarted = true;
        }

        private void GenerateRandomTicketsForTestObjects()
        {
            var random = new Random(DateTime.Now.Millisecond);
            var tickets = Database.Entity.Tickets.Where(item => item.TestTypeId == _settingsViewModel.TestTypeSelector.SelectedTestType.Id)
                .ToList();

            if (TestList.Count > tickets.Count)
                throw new ArgumentException("Кандидатов больше чем билетов, невозможно распределить билеты между кандидатами");

            foreach (Test testItem in TestList)
            {
                int index = random.Next(tickets.Count);
                testItem.Ticket = tickets[index];
                tickets.Remove(testItem.Ticket);
            }
        }

        /// <summary>
        /// Окончание текущема экзамена. Завершается количество учебных сессий (Stop), внутреннее
        /// представление объекта Test дополняется некоторой статистикой по сессии
        /// </summary>
        private void EndSession(bool isForcedEnd)
        {
            // A Test with IsEnabled false has an active student. Without a forced end, the session
            // is kept and the user is told so.
            if (TestList.Any(l => l.IsEnabled == false) && !isForcedEnd)
            {
                MsgWindow.Show(Dorleria.NetExam.Common.NetExam.MessageText.LessonIsActiveStudent);
                return;
            }

            // Nothing changes when the user declines the stop confirmation.
            if (TerminateSession())
            {
                IsLessonStarted = false;
                _settingsViewModel.UpdateData();
            }
        }

        public bool TerminateSession ()
        {
            // Any result other than true cancels the stop and returns false with no state changed.
            if (MsgWindow.Show(Dorleria.NetExam.Common.NetExam.MessageText.LessonStopQuestion, "", MsgWindowType.YesNo) != true)
                return false;

            Ticket = null;

            Database.Save();

            foreach (var testItem in TestList)
            {
                testItem.Stop();
                testItem.Student = null;
                testItem.SessionFinished();
                // The client-side ticket, blocks and bonus are cleared so the next session starts
                // with nothing left on the client.
                if (testItem.Client != null)
                {
                    testItem.Client.Ticket = null;
                    if (testItem.Client.Blocks != null)
                        testItem.Client.Blocks.Clear();
                    testItem.Client.TicketBonus = null;
                }
            }
            return true;
        }

        private void UpdateTestObject(Test testItem)
        {
            testItem.CurrentExam = CurrentExam;
            // The selector is created once per Test, without auto-selecting its first item, and is
            // then reused across lessons.
            if (testItem.TestSelector == null)
            {
                testItem.TestSelector = new TestTypeSelectorViewModel {IsAutoSelectFirstItem = false};
            }

            // Individual mode resets the selector so each client chooses its own test type;
            // otherwise it mirrors the instructor's selection.
            if (TestSettingsViewModelViewModel.Instance.IsIndividualMode)
            {
                testItem.TestSelector.Reset();
            }
            else
            {
                testItem.TestSelector.CopyFrom(TestSettingsViewModelViewModel.Instance.TestTypeSelector);
            }

            if (TestSettingsViewModelViewModel.Instance.IsInnerExamMode)
            {
                testItem.TestMode = Test.ETestMode.EMethod;
                testItem.QuestionCategory = null;
            }

            // Random-ticket mode leaves the ticket null here; a ticket is generated when the
            // client asks for a new one.
            testItem.Ticket = !TestSettingsViewModelViewModel.Instance.IsRandomTicket ? Ticket : null;

            // With an instructor group, categories are pushed only when the group's students map
            // to exactly one category; otherwise the selector keeps its previous categories.
            // Without a group, all categories are offered.
            if (this.TestSettings.IsInstructorMode && Test.Group != null)
            {
                var testCategories = Database.GetTicketCategoriesForStudentList(Test.Group.Students);
                var testCatgoriesAry = testCategories.ToArray();
                if (testCatgoriesAry.Count() == 1)
                    testItem.TestSelector.UpdateTicketCategories(testCatgoriesAry);
            }
            else
            {
                testItem.TestSelector.UpdateTicketCategories(Database.Entity.TicketCategories);
            }
            testItem.SessionStarted();
        }

        private void DistributeStudents()
        {
            // Selects the group's non-archived members, ordered by name, who are not already at a
            // disabled Test. Settings must have a Group and every disabled Test a Student, or this
            // throws. The query is deferred and is evaluated again by each use below.
            var students =
                _settingsViewModel.Group.Students.Where(s => !s.IsArchive)
                    .Where(
                        s =>
                            TestList.Any(l => !l.IsEnabled && l.Student.Id == s.Id) == false)
                    .OrderBy(s => s.Name);

            if (TestList.Any() == false)
            {
                MsgWindow.Show(Dorleria.NetExam.Common.NetExam.MessageText.LessonNoActiveClient);
                return;
            }

            if (students.Any() == false)
            {
                MsgWindow.Show(Dorleria.NetExam.Common.NetExam.MessageText.LessonNoStudentDistrib);
                return;
            }

            // Free clients are connected and enabled and stay in TestList order, so assignment
            // follows ascending client number.
            var freeLessons = this.TestList.Where(l => l.IsConnected && l.IsEnabled).ToList();
            // Guid.Empty is passed when no ticket category is selected.
            var catId = this.TestSettings.TestTypeSelector.SelectedTicketCategory == null
                ? Guid.Empty
                : this.TestSettings.TestTypeSelector.SelectedTicketCategory.Id;

            // GetStudents receives the free-client count. The loop below indexes freeLessons by
            // position, so it must return no more students than that. For example, 3 free clients
            // and 5 students give at most 3 assignments, the first going to the lowest-numbered
            // free client.
            var testsForRun = StudentDistribution.GetStudents(students, catId, this.TestList.Count(l => l.IsEnabled && l.IsConnected));
            
            if (testsForRun != null)
            {
                bool shuffleTicket;

                if (TestProcedure == ETestProcedures.Exam || TestProcedure == ETestProcedures.Method)
                    shuffleTicket = TestSettingsViewModelViewModel.Instance.IsShuffleQuestionsInTicket;
                else
                    shuffleTicket = true;

                for (int i = 0; i < testsForRun.Count; i++)
                {
                    var selectedStudent = testsForRun[i];
                    var freeLesson = freeLessons[i];

                    // CurrentDispatcher is the calling thread's dispatcher. The student is set
                    // synchronously, then UpdateState and TryToStartTest are queued to run in that
                    // order after the current work.
                    Dispatcher.CurrentDispatcher.Invoke(() => { freeLesson.Student = selectedStudent; });
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => freeLesson.UpdateState()));
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => freeLesson.TryToStartTest()));
                }
            }
        }

        public bool IsTicketIdAvailable(Guid randomTicketId)
        {
            // True when no Test holds a ticket with this ID, including when no Test has a ticket
            // at all.
            return !TestList.Any(item => item.Ticket != null && item.Ticket.Id == randomTicketId);
        }

        /// <summary>
        /// Client statuses that IsStudentTesting counts as actively being tested.
        /// </summary>
        private static HashSet<ClientTestingStatus> isClientTestingStatuses = new HashSet<ClientTestingStatus>()
        {
            ClientTestingStatus.WaitItIsYou,
            ClientTestingStatus.ViewInfo,
            ClientTestingStatus.ProcessingTicket,
            ClientTestingStatus.ProcessingTicketBonus
        };

        public bool IsStudentTesting(Student student)
        {
            // Uses the first Test holding the student; a student with no Test is not testing. A
            // Test found here must have a Client.
            var lesson = TestList.Where(item => item.Student != null)
                .FirstOrDefault(item => item.Student.Id == student.Id);
            if (lesson != null)
            {
                return isClientTestingStatuses.Contains(lesson.Client.ClientTestingStatus);
            }

            return false;
        }
    }
}
