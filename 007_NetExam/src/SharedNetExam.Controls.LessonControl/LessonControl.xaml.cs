/*
 * Code-behind for a WPF control that shows one Lesson per connected network client and runs an
 * exam session over them. Static events from NetExamClientManager arrive off the UI thread. Each
 * handler marshals onto the Dispatcher, finds the lesson whose Name equals the client ID, and
 * registers, updates, saves or clears it. The control switches between a settings panel and a
 * lesson panel. The start handler builds and inserts an Exam. Lessons are saved against that exam
 * when a client finishes. The end-session handler clears the lessons and shows the settings panel
 * again.
 */
using Dorleria.IA_Testing;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.NetExam.Shared;
using Dorleria.Toolkit.WPF.Extensions;
using Dorleria.Toolkit.WPF.Localization;
using Microsoft.Practices.Unity;
using NetExam.Common.NetExam;
using NetExam.Controls;
using NetExam.Forms;
using NetExamClient.NetExamSrvClient;
using NetExamService;
using SharedNetExam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace NetExam.Controls
{
    public partial class LessonControl
    {
        #region Property

        /// <summary>
        /// Set only by the start handler, so it stays null until a session has been started;
        /// lessons that finish before that are saved with a null exam.
        /// </summary>
        public Exam CurrectExam { get; private set; }

        /// <summary>
        /// Backing list of the lesson ListBox. List&lt;T&gt; raises no change notifications, so
        /// anything that edits it must refresh the list box itself.
        /// </summary>
        public List<Lesson> Lessons
        {
            get { return _lessons; }
        }

        public TestProcedure TestProcedure
        {
            get { return (TestProcedure)GetValue(TestProcedureProp); }
            set { SetValue(TestProcedureProp, value); }
        }

        private LessonControlType _lessonControlType;

        /// <summary>
        /// Changing the mode takes effect at once: it toggles the distribution button and tells the
        /// settings panel whether this is an exam (Inspector) session.
        /// </summary>
        public LessonControlType LessonControlType
        {
            get { return _lessonControlType; }
            set
            {
                _lessonControlType = value;

                switch (_lessonControlType)
                {
                    case LessonControlType.Inspector:
                        BtnStudentDistribution.Visibility = Visibility.Collapsed;
                        break;
                    case LessonControlType.Instructor:
                        BtnStudentDistribution.Visibility = Visibility.Visible;
                        break;
                }

                ctrlLessonSettings.IsExam = _lessonControlType == LessonControlType.Inspector;
            }
        }

        #endregion Property

        #region Field

        /// <summary>
        /// Points at the most recently constructed non-design-mode instance; the start handler
        /// reads settings through it rather than through this.
        /// </summary>
        public static LessonControl Current
        {
            get { return thisControl; }
        }

        private static LessonControl thisControl = null;

        List<Lesson> _lessons = new List<Lesson>();

        public DateTime TestingDateTime = DateTime.Now;

        #endregion Field

        #region IOC

        [Dependency]
        public IExamService ExamService { get; set; }

        #endregion IOC

        #region DepProp

        /// <summary>
        /// Defaults to PDD_СоветскаяМетодика until the start handler assigns the procedure chosen
        /// in the settings panel.
        /// </summary>
        public static readonly DependencyProperty TestProcedureProp = DependencyProperty.Register(nameof(TestProcedure), typeof(TestProcedure), typeof(LessonControl), new UIPropertyMetadata(TestProcedure.PDD_СоветскаяМетодика));

        #endregion DepProp

        public LessonControl()
        {
            // Injects the Unity [Dependency] properties, so ExamService is set before any handler
            // can call it.
            this.BuildUp();

            // Localized strings are put into Resources before InitializeComponent, so the markup
            // it loads can find them under these keys.
            Resources.Add("LessonControl.NewMethod", LocalizationService.Instance.GetValueOrDefault("LessonControl.NewMethod", "Новая методика"));
            Resources.Add("LessonControl.OldMethod", LocalizationService.Instance.GetValueOrDefault("LessonControl.OldMethod", "Старая методика"));
            Resources.Add("LessonControl.Examination", LocalizationService.Instance.GetValueOrDefault("LessonControl.Examination", "Сдача экзамена: "));
            Resources.Add("LessonControl.RemainingTime", LocalizationService.Instance.GetValueOrDefault("LessonControl.RemainingTime", "Оставшееся время: "));
            Resources.Add("LessonControl.RemainingTimeEx", LocalizationService.Instance.GetValueOrDefault("LessonControl.RemainingTimeEx", "Оставшееся время для доп. вопросов: "));

            InitializeComponent();

            if (!this.IsInDesignMode())
            {
                //Обновление строк с языка
                BtnStudentDistribution.Content = LocalizationService.Instance.GetValueOrDefault("LessonControl.StudentDistribution", "Распределить кандидатов");
                txNotAnswer.Text = LocalizationService.Instance.GetValueOrDefault("LessonControl.NotAnswer", "Ответ не дан");
                txViewAnswer.Text = LocalizationService.Instance.GetValueOrDefault("LessonControl.ViewAnswer", "Просмотр вопроса");
                txRightAnswer.Text = LocalizationService.Instance.GetValueOrDefault("LessonControl.RightAnswer", "Ответ верен");
                txAnswer.Text = LocalizationService.Instance.GetValueOrDefault("LessonControl.Answer", "Ответ");
                txWrong.Text = LocalizationService.Instance.GetValueOrDefault("LessonControl.Wrong", "не верен");
                BtnEndSession.Content = LocalizationService.Instance.GetValueOrDefault("LessonControl.EndSession", "Завершить сессию");

                // Current and the client event subscriptions are set up only at run time, not in
                // the designer.
                thisControl = this;

                NetExamClientManager.OnClientConnnect += NetExamClientManager_OnClientConnnect;
                NetExamClientManager.OnClinetDisconnect += NetExamClientManager_OnClinetDisconnect;
                NetExamClientManager.OnClientWhoIs += NetExamClientManager_OnClientWhoIs;
                NetExamClientManager.OnClientUpdate += NetExamClientManager_OnClientUpdate;
                NetExamClientManager.OnClientGetNewTicket += NetExamClientManager_OnClientGetNewTicket;
                lbLesson.ItemsSource = _lessons;
            }
            // Unlike the other subscriptions, this one is made in design mode too.
            NetExamClientManager.OnClientGetNextRandomTicket += OnClientGetNextRandomTicket;
        }

        //Получить следующий билет после независимого от вопросов.
        private void OnClientGetNextRandomTicket(ClientInfo clientInfo)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                //Сохранить данные
                ExamService.SaveChanges();
            }));

            NetExamHelper.callFunctionFromThread(() =>
            {
                //Если есть ожидаемый респонс
                var lesson = Lessons.FirstOrDefault(l => l.GetClient() != null && l.GetClient().ID == clientInfo.ID);
                if (lesson != null)
                {
                    lesson.IsWaitingForNewLessonItem = false;
                }

                Thread.Sleep(500);
                //Получить экземпляр
                lesson = Lessons.FirstOrDefault(l => l.Name == clientInfo.ID);
                if (lesson != null)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        //Отправить следующий случайный билетик
                        if (lesson.IsConnected)
                            lesson.ExecuteNextRandomTicket(clientInfo);
                    }));
                }
            });
        }

        /// <summary>
        /// Same pattern as the random-ticket handler: save asynchronously, wait 500 ms in the
        /// background, then re-run registration on the UI thread for the matching connected lesson.
        /// </summary>
        private void NetExamClientManager_OnClientGetNewTicket(NetExamService.NetExamClient client)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                //Сохранить данные
                ExamService.SaveChanges();
            }));

            NetExamHelper.callFunctionFromThread(() =>
            {
                Thread.Sleep(500);

                Lesson lesson = _lessons.Where(l => l.Name == client.ID).FirstOrDefault();
                if (lesson != null)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (lesson.IsConnected)
                            lesson.ExecuteRegistration();
                    }));
                }
            });
        }

        /// <summary>
        /// Reacts to a client status change. A Failure or SuccessfullyCompleted status saves the
        /// lesson against CurrectExam, guarded by IsSave so repeated updates save it only once. A
        /// None status on a lesson that is not IsOk wipes its ticket data instead.
        /// </summary>
        void NetExamClientManager_OnClientUpdate(NetExamService.NetExamClient clinet)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Lesson clientLesson = _lessons.FirstOrDefault(l => l.Name == clinet.ID);
                if (clientLesson != null)
                {
                    clientLesson.UpdateState();
                    var client = clientLesson.GetClient();
                    if (client != null)
                    {
                        ClientTestiongStatus[] endTestStatus = new ClientTestiongStatus[]
                        {
                            ClientTestiongStatus.Failure,
                            ClientTestiongStatus.SuccessfullyCompleted
                        };

                        if (endTestStatus.Contains(client.ClientTestiongStatus))
                        {
                            if (!clientLesson.IsSave)
                                clientLesson.Save(CurrectExam);
                        }
                        else if (!clientLesson.IsOk && client.ClientTestiongStatus == ClientTestiongStatus.None)
                        {
                            ClearLesson(clientLesson);
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Drops the ticket, blocks and bonus from the lesson's client but keeps the client and the
        /// lesson itself; lessons without a client are left untouched.
        /// </summary>
        void ClearLesson(Lesson lesson)
        {
            var client = lesson.GetClient();
            if (client != null)
            {
                client.Ticket = null;
                if (client.Blocks != null)
                    client.Blocks.Clear();
                client.TicketBonus = null;
                lesson.UpdateState();
            }
        }

        /// <summary>
        /// Copies the client's IsOk flag onto its lesson, which later decides whether a None status
        /// clears that lesson.
        /// </summary>
        void NetExamClientManager_OnClientWhoIs(ClientInfo clientInfo)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Lesson lesson = _lessons.FirstOrDefault(l => l.Name == clientInfo.ID);
                if (lesson != null)
                {
                    lesson.IsOk = clientInfo.IsOk;
                    lesson.UpdateState();
                }
            }));

        }

        /// <summary>
        /// A disconnect only unregisters the lesson; the lesson stays in the list, so a reconnect
        /// with the same ID reuses it.
        /// </summary>
        void NetExamClientManager_OnClinetDisconnect(NetExamService.NetExamClient client)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Lesson lesson = _lessons.FirstOrDefault(l => l.Name == client.ID);
                if (lesson != null)
                {
                    lesson.Unregister();
                    lesson.UpdateState();
                }
            }));
        }

        /// <summary>
        /// Creates a lesson for a new client ID, or re-registers the existing one, so each ID has
        /// at most one lesson.
        /// </summary>
        private void NetExamClientManager_OnClientConnnect(NetExamService.NetExamClient client)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // BeginInit/EndInit bracket the list edit so the ListBox does not react halfway
                // through it.
                lbLesson.BeginInit();
                if (!_lessons.Exists(l => l.Name == client.ID))
                {
                    Lesson l = new Lesson(client.ID);

                    l.Register();

                    _lessons.Add(l);

                    // Sorts numerically, so IDs "10" and "2" end up as 2, 10 rather than in string
                    // order; an ID that is not an integer makes int.Parse throw here.
                    _lessons.Sort((l1, l2) =>
                    {
                        int i1 = int.Parse(l1.Name);
                        int i2 = int.Parse(l2.Name);

                        return i1.CompareTo(i2);
                    });
                }
                else
                {
                    _lessons.Where(l => l.Name == client.ID).First().Register();
                }
                lbLesson.EndInit();
            }));


        }

        /// <summary>
        /// Assigns students of the selected group to free lessons. The order of the checks matters:
        /// no group, then no lessons, then no remaining students each show a message and stop.
        /// </summary>
        private void BtnStudentDistribution_Click(object sender, RoutedEventArgs e)
        {
            Group group = ctrlLessonSettings.cbGroups.SelectedItem as Group;

            if (group == null)
            {
                MsgWindow.Show(Common.NetExam.MessageText.LessonSelectGroup);
                return;
            }

            // Keeps students who are not archived and not already held by a disabled lesson (one
            // with an active student), ordered by name.
            var students = group.Students.Where(s => !s.IsArchive).Where(s => !Lessons.Any(l => !l.IsEnabled && l.Student.Id == s.Id)).OrderBy(s => s.Name);

            if (!Lessons.Any())
            {
                MsgWindow.Show(Common.NetExam.MessageText.LessonNoActiveClient);
                return;
            }
            if (!students.Any())
            {
                MsgWindow.Show(Common.NetExam.MessageText.LessonNoStudentDistrib);
                return;
            }

            // A null result leaves every lesson unchanged.
            var result = StudentDistribution.GetStudents(students);

            if (result != null)
            {
                ProgressForm.ShowProgress(LocalizationService.Instance.GetValueOrDefault("LessonControl.DistributionStudent", "Распределение кандидатов. Подождите ..."));
                // Free lessons are taken on the UI thread before the background work; the i-th
                // chosen student goes to the i-th connected, enabled lesson in list order.
                List<Lesson> freeLessons = Lessons.Where(l => l.IsConnected).Where(l => l.IsEnabled).ToList();

                NetExamHelper.callFunctionFromThread(() =>
                {
                    try
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            for (int i = 0; i < result.Count; i++)
                            {
                                freeLessons[i].Student = result[i];
                                freeLessons[i].ExecuteRegistration();
                                freeLessons[i].UpdateState();
                                Thread.Sleep(10);
                            }
                        }));
                    }
                    finally
                    {
                        // The progress form is closed in finally, so it also closes if queuing the
                        // assignment work throws.
                        Dispatcher.Invoke(new Action(ProgressForm.CloseProgress));
                    }
                });
            }
        }

        private void SettingsShow()
        {
            ctrlLesson.Visibility = Visibility.Collapsed;

            ctrlLessonSettings.Visibility = Visibility.Visible;
        }
        private void SettingsHide()
        {
            ctrlLesson.Visibility = Visibility.Visible;

            ctrlLessonSettings.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// True while the lesson panel is shown, that is, between a start and an end session.
        /// </summary>
        public bool IsStart
        {
            get { return ctrlLesson.Visibility == Visibility.Visible; }
        }

        /// <summary>
        /// Maps the settings panel to a procedure. The PDD option with method index 0 gives
        /// PDD_СоветскаяМетодика and index 1 gives PDD_НоваяМетодика. The hazardous-materials
        /// option with index 0 or 1 gives the Speciality variants. Any other combination throws.
        /// </summary>
        private void ctrlLessonSettings_OnStartClick()
        {
            if (ctrlLessonSettings.rbPDD.IsChecked.GetValueOrDefault() && ctrlLessonSettings.cbMethodCource.SelectedIndex == 0)
                TestProcedure = TestProcedure.PDD_СоветскаяМетодика;
            else if (ctrlLessonSettings.rbPDD.IsChecked.GetValueOrDefault() && ctrlLessonSettings.cbMethodCource.SelectedIndex == 1)
                TestProcedure = TestProcedure.PDD_НоваяМетодика;
            else if (ctrlLessonSettings.rbHazardousMaterials.IsChecked.GetValueOrDefault() && ctrlLessonSettings.cbMethodCource.SelectedIndex == 0)
            {
                TestProcedure = TestProcedure.Speciality_СоветскаяМетодика;
            }
            else if (ctrlLessonSettings.rbHazardousMaterials.IsChecked.GetValueOrDefault() && ctrlLessonSettings.cbMethodCource.SelectedIndex == 1)
                TestProcedure = TestProcedure.Speciality_НоваяМетодика;
            else
                throw new InvalidOperationException();

            CurrectExam = new Exam()
            {
                Id = Guid.NewGuid(),
                Instructor = App.Current.CurrentUser,
                Metodik = (int)TestProcedure,
                Dt = DateTime.Now
            };

            // Inspector sessions use fixed limits per procedure. For example,
            // Speciality_СоветскаяМетодика gets TimeLimit 10 and ErrorCount 1.
            if (LessonControlType == LessonControlType.Inspector)
            {
                switch (TestProcedure)
                {
                    case TestProcedure.PDD_СоветскаяМетодика:
                        CurrectExam.TimeLimit = 20;
                        CurrectExam.ErrorCount = 2;
                        break;
                    case TestProcedure.PDD_НоваяМетодика:
                        CurrectExam.TimeLimit = 20;
                        CurrectExam.ErrorCount = 2;
                        break;
                    case TestProcedure.PDD_è:
                        CurrectExam.TimeLimit = 45;
                        CurrectExam.ErrorCount = 3;
                        break;
                    case TestProcedure.Speciality_НоваяМетодика:
                        CurrectExam.TimeLimit = 30;
                        CurrectExam.ErrorCount = 2;
                        break;
                    case TestProcedure.Speciality_СоветскаяМетодика:
                        CurrectExam.TimeLimit = 10;
                        CurrectExam.ErrorCount = 1;
                        break;
                    default:
                        throw new InvalidOperationException();
                }
            }
            else
            {
                // Instructor sessions fix only PDD_НоваяМетодика at 20 and 2. Every other
                // procedure takes its values from the two settings text boxes, and non-integer
                // text there makes int.Parse throw before the exam is inserted.
                if (TestProcedure == TestProcedure.PDD_НоваяМетодика)
                {
                    CurrectExam.TimeLimit = 20;
                    CurrectExam.ErrorCount = 2;
                }
                else
                {
                    CurrectExam.TimeLimit = int.Parse(Current.ctrlLessonSettings.tbTimeOut.Text);
                    CurrectExam.ErrorCount = int.Parse(Current.ctrlLessonSettings.tbErrorCount.Text);
                }
            }

            ExamService.Insert(CurrectExam, true);

            // Lesson.Group is static, so it is shared by all lessons. Inspector sessions clear it;
            // Instructor sessions with no group selected keep whatever value it already had.
            switch (_lessonControlType)
            {
                case LessonControlType.Inspector:
                    Lesson.Group = null;
                    break;
                case LessonControlType.Instructor:
                    if (Current.ctrlLessonSettings.cbGroups.SelectedItem != null)
                        Lesson.Group = Current.ctrlLessonSettings.cbGroups.SelectedItem as Group;
                    break;
            }


            // Every lesson is refreshed so it picks up the new exam settings before the lesson
            // panel is shown.
            Lessons.ForEach(l => l.UpdateState());
           
            SettingsHide();
        }

        /// <summary>
        /// Saves first, then refuses to end while any lesson is disabled, which marks an active
        /// student. After confirmation it unassigns every student, clears each lesson's ticket data
        /// and returns to the settings panel.
        /// </summary>
        private void BtnEndSession_Click(object sender, RoutedEventArgs e)
        {
            ExamService.SaveChanges();

            if (Lessons.Any(l => !l.IsEnabled))
            {
                MsgWindow.Show(Common.NetExam.MessageText.LessonIsActiveStudent);
                return;
            }

            if (MsgWindow.Show(Common.NetExam.MessageText.LessonStopQuestion, messageWindowType: MsgWindowType.YesNo) == true)
            {
                Lessons.ForEach(l =>
                {
                    l.Student = null;
                    ClearLesson(l);
                });
                SettingsShow();
            }
        }

        /// <summary>
        /// Reassigning ItemsSource makes the ListBox re-read the list, because List&lt;T&gt; does
        /// not notify it of changes.
        /// </summary>
        internal void UpdateData()
        {
            if (!this.IsInDesignMode())
            {
                Lessons.ToList().ForEach(l => l.UpdateState());
                lbLesson.ItemsSource = null;
                lbLesson.ItemsSource = Lessons;
            }
        }

        /// <summary>
        /// Expects the clicked button's DataContext to be the QuestionContract to preview.
        /// </summary>
        private void BtnShowQuestion(object sender, RoutedEventArgs e)
        {
            PreviewQuestion.PreviewQuestionShow((sender as Button).DataContext as QuestionContract);
        }
    }
}
