/*
 * Models one exam workstation, keyed by an id, for a WPF view. It links the id to the connected
 * remote client with the same ID, the selected student and a ticket list, and exposes captions,
 * status images and countdown times for binding. Status changes raised by the client are moved
 * onto the dispatcher thread and drive the timers: ProcessingTicket starts the main countdown,
 * ProcessingTicketBonus swaps it for a bonus countdown sized from the client's blocks, and other
 * states stop or reset them. ExecuteRegistration builds a ClientInfo from the student and the
 * lesson settings, generates tickets and sends them to the client. Stop and Shutdown call back
 * into the client, and Save writes the archive and exam records. Register must run before status
 * changes are tracked, and Unregister detaches it and frees the student; the selected group and
 * the student list are static and shared by every lesson.
 */
using System;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using Dorleria.Toolkit.Extensions;
using NetExam.Controls;
using System.Windows.Threading;
using NetExam.DB;
using NetExam.Service;
using System.ServiceModel;
using Common;
using SharedNetExam;
using System.Diagnostics;
using System.Threading;
using NLog;

namespace NetExam.Controls.Lessons
{
    /// <summary>
    /// Derives from DependencyObject so TimeOut and BonusTimeOut can be dependency properties; the
    /// computed members are announced by hand through INotifyPropertyChanged. SetValue and the
    /// DispatcherTimers tie the instance to the thread that owns its Dispatcher.
    /// </summary>
    public class Lesson : DependencyObject, INotifyPropertyChanged
    {
        #region Declarations

        public bool IsTester { get { return false; } }

        /// <summary>
        /// NLog logger for this class; messages carry tags such as BASELINE, CLIENT and STUDENT.
        /// </summary>
        private static readonly NLog.Logger DiagnosticsLogger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Identifies both the lesson and its client: Client looks up the client whose ID equals
        /// this value, and Name returns it unchanged.
        /// </summary>
        private String _ID;
        /// <summary>
        /// One field holds whichever countdown timer is current. StartBonusTimeOut overwrites it,
        /// and StopTimeOut and StopBonusTimeOut both stop and clear this same field.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Wall-clock start of each countdown, set when a timer starts and reset to now by
        /// ResetTimeOuts.
        /// </summary>
        private DateTime _examBegin;
        private DateTime _bonusExamBegin;
        /// <summary>
        /// Set when the bonus stage starts and cleared when the main stage starts;
        /// TimeCaptionString uses it to tell whether the spent time covers only the main questions.
        /// </summary>
        private bool _hasBonusQuestions;
        /// <summary>
        /// Full main duration taken from ExecuteRegistration; each tick subtracts the stopwatch's
        /// elapsed time from it instead of decrementing a counter.
        /// </summary>
        private TimeSpan _examTimeOut;
        /// <summary>
        /// Full bonus duration, copied from BonusTimeOut when the bonus stage starts, because
        /// BonusTimeOut itself shrinks on every tick.
        /// </summary>
        private TimeSpan _bonusExamTimeOut;
        /// <summary>
        /// Stopwatches measure the real elapsed time of each stage; after a stage ends, Time and
        /// BonusTime report these values as spent time.
        /// </summary>
        private Stopwatch _examStopwatch;
        private Stopwatch _bonusExamStopWatch;
        #endregion

        /// <summary>
        /// Caption shown next to Time. While the main questions are running it reads as remaining
        /// time. From the bonus stage onward, or after a result, the main clock is frozen, so it
        /// reads as spent time.
        /// </summary>
        public string TimeCaptionString
        {
            get
            {
                // Without a client there is no status to describe, so the caption is empty.
                if (Client == null)
                    return string.Empty;

                switch (Client.ClientTestiongStatus)
                {
                    case ClientTestiongStatus.ProcessingTicketBonus:
                    case ClientTestiongStatus.Success:
                    case ClientTestiongStatus.Fail:

                        // With a bonus stage taken, the caption makes clear that the time covers
                        // only the main questions.
                        if (!_hasBonusQuestions)
                            return Language.Instance.Get("LessonControl.SpentTime", "Затраченное время: ");
                        else
                            return Language.Instance.Get("LessonControl.SpentTimeEx", "Затраченное время на основные вопросы: ");
                    default:
                        return Language.Instance.Get("LessonControl.RemainingTime", "Оставшееся время: ");
                }
            }
        }

        /// <summary>
        /// Caption for BonusTime. During ProcessingTicketBonus it still reads as remaining time,
        /// unlike TimeCaptionString, because the bonus clock is the one counting down then.
        /// </summary>
        public string BonusTimeCaption
        {
            get
            {
                if (Client == null)
                    return string.Empty;

                switch (Client.ClientTestiongStatus)
                {
                    case ClientTestiongStatus.Success:
                    case ClientTestiongStatus.Fail:
                        return Language.Instance.Get("LessonControl.SpentTimeBonusEx", "Затраченное время на доп. вопросы: ");
                    default:
                        return Language.Instance.Get("LessonControl.RemainingTimeBonusEx", "Оставшееся время для доп. вопросов: ");
                }
            }
        }

        #region Dependency properties

        /// <summary>
        /// Registered with no metadata, so the default is null; null means no main countdown is
        /// set.
        /// </summary>
        public static readonly DependencyProperty TimeOutProperty =
            DependencyProperty.Register("TimeOut", typeof(TimeSpan?), typeof(Lesson), null);

        /// <summary>
        /// While the main questions run, this is the remaining time (TimeOut). Once that stage has
        /// ended it is the spent time, capped at the full duration. Example: 20:00 limit and 12:30
        /// elapsed gives 12:30; 20:00.4 elapsed gives 20:00.
        /// </summary>
        public TimeSpan? Time
        {
            get
            {
                // TimeOut's getter also forces the property to null when no client exists, so this
                // returns null.
                if (Client == null)
                    return TimeOut;

                switch (Client.ClientTestiongStatus)
                {
                    case ClientTestiongStatus.ProcessingTicketBonus:
                    case ClientTestiongStatus.Success:
                    case ClientTestiongStatus.Fail:
                        // Relies on StartTimeOut having created _examStopwatch before the client
                        // reaches these states. The cap hides the overshoot of up to one tick
                        // interval that can build up before the tick handler stops the stopwatch.
                        return _examStopwatch.Elapsed <= _examTimeOut ? _examStopwatch.Elapsed : _examTimeOut;

                    default:
                        return TimeOut;
                }
            }
        }

        /// <summary>
        /// Remaining main time, rewritten on every tick. The getter has a side effect: when no
        /// client with this id is present it sets the property to null, so a disconnected lesson
        /// reports no remaining time. Because it calls SetValue, it must be read on the dispatcher
        /// thread.
        /// </summary>
        public TimeSpan? TimeOut
        {
            get
            {
                // Clears the stored value before reading it, so the read below returns null in
                // this case.
                if (Client == null)
                    this.SetValue(TimeOutProperty, null);

                return (TimeSpan?)GetValue(TimeOutProperty);
            }
            set
            {
                SetValue(TimeOutProperty, value);
            }
        }
        /// <summary>
        /// Non-nullable, with zero as the default value; zero both means no bonus time and stops
        /// the bonus tick.
        /// </summary>
        public static readonly DependencyProperty BonusTimeOutProperty =
            DependencyProperty.Register("BonusTimeOut", typeof(TimeSpan), typeof(Lesson), new UIPropertyMetadata(TimeSpan.FromMinutes(0)));

        /// <summary>
        /// Bonus counterpart of Time. It shows remaining bonus time until a final Success or Fail,
        /// then the spent bonus time capped at the full bonus duration.
        /// </summary>
        public TimeSpan? BonusTime
        {
            get
            {
                if (Client == null)
                {
                    return BonusTimeOut;
                }

                switch (Client.ClientTestiongStatus)
                {
                    case ClientTestiongStatus.Success:
                    case ClientTestiongStatus.Fail:
                        // If the bonus stopwatch was never created, the lifted comparison of null
                        // with a TimeSpan is false. The result is then _bonusExamTimeOut, which
                        // stays zero unless a bonus stage ran.
                        return _bonusExamStopWatch?.Elapsed <= _bonusExamTimeOut ? _bonusExamStopWatch.Elapsed : _bonusExamTimeOut;
                    default:
                        return BonusTimeOut;
                }
            }
        }

        /// <summary>
        /// Remaining bonus time. Ticks rewrite it, ResetTimeOuts sets it to zero, and Save records
        /// it in the archive entry.
        /// </summary>
        public TimeSpan BonusTimeOut
        {
            get
            {
                return (TimeSpan)GetValue(BonusTimeOutProperty);
            }
            set
            {
                SetValue(BonusTimeOutProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// Raised through ExecutePropertyChanged for the computed members that have no dependency
        /// property of their own.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Timers

        /// <summary>
        /// Removing the handler before adding it means repeated Register calls leave exactly one
        /// subscription. If no client exists yet, nothing is subscribed, but the log line is still
        /// written.
        /// </summary>
        public void Register()
        {
            if (Client != null)
            {
                Client.OnClientTestiongStatusChanged -= Client_OnClientTestiongStatusChanged;
                Client.OnClientTestiongStatusChanged += Client_OnClientTestiongStatusChanged;
            }

            DiagnosticsLogger.Info("BASELINE Status subscription added. LessonId={0}; ClientId={1}", _ID, Client == null ? string.Empty : Client.ID);
        }

        /// <summary>
        /// Detaches from the client, stops both countdowns, frees the student and marks the lesson
        /// free again. Clearing Student also swaps in an empty ticket list through the Student
        /// setter.
        /// </summary>
        public void Unregister()
        {
            DiagnosticsLogger.Info("BASELINE Lesson unregister. LessonId={0}; ClientId={1}", _ID, Client == null ? string.Empty : Client.ID);

            if (Client != null)
            {
                Client.OnClientTestiongStatusChanged -= Client_OnClientTestiongStatusChanged;
            }
            StopTimeOut();
            StopBonusTimeOut();
            Student = null;
            IsEnabled = true;
        }

        /// <summary>
        /// Starts the main countdown: a new stopwatch and a 500 ms Background-priority timer on
        /// this object's dispatcher. Each tick recomputes TimeOut from the full duration, so late
        /// or skipped ticks do not make it drift. Example: 20:00 limit and 5:00.5 elapsed gives
        /// 14:59.5.
        /// </summary>
        private void StartTimeOut()
        {
            _examStopwatch = new Stopwatch();

            _timer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher) { Interval = TimeSpan.FromMilliseconds(500) };
            DiagnosticsLogger.Info("BASELINE Timer created. LessonId={0}; Kind=Exam; Timer={1}", _ID, _timer.GetHashCode());
            _timer.Tick += (s, e) =>
            {
                // Ends the countdown when TimeOut is null or has reached zero or below. TimeOut
                // becomes null when the TimeOut getter finds no client or ResetTimeOuts runs. The
                // last recomputation can leave TimeOut slightly negative for one interval before
                // this branch stops the timer.
                if (!TimeOut.HasValue || TimeOut.Value <= TimeSpan.Zero)
                {
                    (s as DispatcherTimer).Stop();
                    _examStopwatch.Stop();
                    return;
                }

                // Only Time needs a manual notification; TimeOut is a dependency property, so
                // bindings to it update on their own.
                TimeOut = _examTimeOut - _examStopwatch.Elapsed;
                ExecutePropertyChanged("Time");
            };

            _examBegin = DateTime.Now;
            _timer.Start();
            _examStopwatch.Start();
        }

        /// <summary>
        /// Starts the bonus countdown, sized at 5 minutes per entry in Client.Blocks. Example: 3
        /// blocks give 15:00; 0 blocks give zero, and the first tick stops at once. Client must
        /// resolve to a client here.
        /// </summary>
        private void StartBonusTimeOut()
        {
            _bonusExamStopWatch = new Stopwatch();

            BonusTimeOut = TimeSpan.FromMinutes(Client.Blocks.Count * 5);
            _bonusExamTimeOut = BonusTimeOut;
            // Replaces the shared _timer reference, which is why the status handler stops the main
            // timer before calling this method.
            _timer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(500)
            };
            DiagnosticsLogger.Info("BASELINE Timer created. LessonId={0}; Kind=Bonus; Timer={1}", _ID, _timer.GetHashCode());
            _timer.Tick += (s, e) =>
            {
                // No null check, unlike the main tick, because BonusTimeOut cannot be null.
                if (BonusTimeOut <= TimeSpan.Zero)
                {
                    (s as DispatcherTimer).Stop();
                    _bonusExamStopWatch.Stop();
                    return;
                }

                BonusTimeOut = _bonusExamTimeOut - _bonusExamStopWatch.Elapsed;
                ExecutePropertyChanged("BonusTime");
            };

            _bonusExamBegin = DateTime.Now;
            _timer.Start();
            _bonusExamStopWatch.Start();
        }

        /// <summary>
        /// Clears the displayed times but does not stop timers. A running main tick then sees a
        /// null TimeOut on its next tick and stops itself.
        /// </summary>
        private void ResetTimeOuts()
        {
            TimeOut = null;
            BonusTimeOut = TimeSpan.Zero;
            _examBegin = DateTime.Now;
            _bonusExamBegin = DateTime.Now;
        }

        /// <summary>
        /// Stops whichever timer is current, plus the main stopwatch. When _timer is already null
        /// it does nothing, so a second stop call after either method has no effect.
        /// </summary>
        private void StopTimeOut()
        {
            if (_timer != null)
            {
                DiagnosticsLogger.Info("BASELINE Timer stopped. LessonId={0}; Timer={1}", _ID, _timer.GetHashCode());
                _timer.Stop();
                _timer = null;
                _examStopwatch?.Stop();
            }
        }

        /// <summary>
        /// Same as StopTimeOut, but stops the bonus stopwatch. Because both methods share _timer,
        /// only the first one called in a pair stops its stopwatch; the second finds _timer null.
        /// </summary>
        private void StopBonusTimeOut()
        {
            if (_timer != null)
            {
                DiagnosticsLogger.Info("BASELINE Timer stopped. LessonId={0}; Timer={1}", _ID, _timer.GetHashCode());
                _timer.Stop();
                _timer = null;
                _bonusExamStopWatch?.Stop();
            }
        }

        /// <summary>
        /// Client status events can come from a thread other than the dispatcher's. In that case
        /// the handler re-posts itself with the same status through BeginInvoke and returns, so
        /// timers and dependency properties are only touched on the owning thread. Posted calls run
        /// later, in the order they were queued.
        /// </summary>
        private void Client_OnClientTestiongStatusChanged(ClientTestiongStatus status)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<ClientTestiongStatus>(Client_OnClientTestiongStatusChanged), status);
                return;
            }

            switch (status)
            {
                // With a bonus stage running, _timer holds the bonus timer, so calling
                // StopBonusTimeOut first also halts the bonus stopwatch and freezes BonusTime.
                case ClientTestiongStatus.Fail:
                    StopBonusTimeOut();
                    StopTimeOut();
                    break;
                // Returning to None clears the displayed main and bonus times.
                case ClientTestiongStatus.None:
                    ResetTimeOuts();
                    break;
                // Starts the main countdown from the _examTimeOut set during registration, and
                // marks that no bonus stage has begun.
                case ClientTestiongStatus.ProcessingTicket:
                    StartTimeOut();
                    _hasBonusQuestions = false;
                    break;
                // The main timer is stopped before the bonus timer replaces it in _timer. Its
                // stopwatch then freezes, so Time shows the spent main time during the bonus
                // stage.
                case ClientTestiongStatus.ProcessingTicketBonus:
                    StopTimeOut();
                    StartBonusTimeOut();
                    _hasBonusQuestions = true;
                    break;
                // Success and Interrupted only stop the current countdown timer.
                case ClientTestiongStatus.Success:
                    StopTimeOut();
                    break;
                case ClientTestiongStatus.Interrupted:
                    StopTimeOut();
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Setting Student to null runs the setter: no change is logged since both values are null,
        /// and TicketList becomes an empty list. The lesson starts enabled, meaning free for
        /// selection.
        /// </summary>
        public Lesson(String id)
        {
            _ID = id;
            Student = null;
            IsEnabled = true;
        }

        /// <summary>
        /// Raises PropertyChanged for the given name; nothing happens when there are no
        /// subscribers.
        /// </summary>
        private void ExecutePropertyChanged(String PropName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(PropName));
        }

        /// <summary>
        /// Registers the selected student on this lesson's client. It locks the lesson, fills a
        /// ClientInfo with limits for the mode, generates the main ticket and, for Category_CD
        /// only, a bonus ticket. Then it stores the time limit, sends the info through ItIsYou and
        /// refreshes every student combo. Student must be set. Any exception propagates after the
        /// end log in finally.
        /// </summary>
        public void ExecuteRegistration()
        {
            Stopwatch registrationStopwatch = Stopwatch.StartNew();
            DiagnosticsLogger.Info("CLIENT REGISTRATION BEGIN LessonId={0}; ClientId={1}; StudentId={2}; ThreadId={3}; SyncContext={4}",
                _ID,
                Client == null ? string.Empty : Client.ID,
                Student == null ? Guid.Empty : Student.id,
                Thread.CurrentThread.ManagedThreadId,
                SynchronizationContext.Current == null ? "null" : SynchronizationContext.Current.GetType().FullName);

            try
            {
                // A disabled lesson that has a student counts as holding that student, so
                // StudentsList on the other lessons hides that student.
                IsEnabled = false;
                // Clearing the cache makes ReexaminationString recompute for this registration.
                _reexaminationString = string.Empty;
                IsSave = false;

                ClientInfo info = new ClientInfo();

                // Inspector mode ignores the typed-in limits and uses fixed time and error limits
                // for each test procedure.
                bool isInspector = false;
                isInspector = LessonControl.Current.LessonControlType == Controls.LessonControlType.Inspector;

                info.ID = this.Name;
                info.StudentId = Student.id;
                info.Name = Student.lastName + " " + Student.firstName + " " + Student.middleName;
                info.IsInspector = isInspector;
                info.TestProcedure = LessonControl.Current.TestProcedure;
                info.CategoryName = StudentCategoriesConverter.Convert(Student.category_type);
                info.Birthday = Student.birthday;

                // Examples: Category_AB gives 20 minutes and 2 errors; DOPOG_Category gives 45
                // minutes and 3 errors. Any procedure not listed throws NotImplementedException
                // before a ticket is generated.
                if (isInspector)
                {
                    info.ShowErrors = false;
                    info.AllowAnswerAllQuestion = LessonControl.Current.ctrlLessonSettings.chbAllowAnswerAllQuestions.IsChecked.Value;
                    info.IsCanNewTicket = true;

                    switch (info.TestProcedure)
                    {
                        case SharedNetExam.e_test_procedures.Category_AB:
                            info.TimeOut = TimeSpan.FromMinutes(20);
                            info.ErrorCount = 2;
                            break;
                        case SharedNetExam.e_test_procedures.Category_CD:
                            info.TimeOut = TimeSpan.FromMinutes(20);
                            info.ErrorCount = 2;
                            break;
                        case SharedNetExam.e_test_procedures.DOPOG_Category:
                            info.TimeOut = TimeSpan.FromMinutes(45);
                            info.ErrorCount = 3;
                            break;
                        case SharedNetExam.e_test_procedures.DOPOG_Category_CISTERN:
                        case SharedNetExam.e_test_procedures.DOPOG_Category_CLASS_1:
                        case SharedNetExam.e_test_procedures.DOPOG_Category_CLASS_7:
                            info.TimeOut = TimeSpan.FromMinutes(30);
                            info.ErrorCount = 2;
                            break;
                        default:
                            throw new NotImplementedException();
                    }
                }
                else
                {
                    // Instructor mode. Category_CD gets fixed limits and cannot answer all
                    // questions. Other procedures read the limits from the settings text boxes.
                    info.ShowErrors = LessonControl.Current.ctrlLessonSettings.chbShowErrors.IsChecked.Value;
                    info.IsCanNewTicket = true;

                    if (info.TestProcedure == SharedNetExam.e_test_procedures.Category_CD)
                    {
                        info.AllowAnswerAllQuestion = false;
                        info.TimeOut = TimeSpan.FromMinutes(20);
                        info.ErrorCount = 2;
                    }
                    else
                    {
                        info.AllowAnswerAllQuestion = LessonControl.Current.ctrlLessonSettings.chbAllowAnswerAllQuestions.IsChecked.Value;
                        // Int32.Parse throws FormatException on empty or non-numeric text, which
                        // aborts the registration. Example: "25" gives a 25-minute limit.
                        info.TimeOut = TimeSpan.FromMinutes(Int32.Parse(LessonControl.Current.ctrlLessonSettings.tbTimeOut.Text));
                        info.ErrorCount = Int32.Parse(LessonControl.Current.ctrlLessonSettings.tbErrorCount.Text);
                    }
                }

                // Built from the logged-in user in last, first, middle name order.
                info.InspectorName = string.Format("{0} {1} {2}", Database.CurrentUser.last_name, Database.CurrentUser.first_name, Database.CurrentUser.mid_name);

                // Chooses the ticket set label from the student's category_type: 1 or below gives
                // the A/B set key, 7 to 10 give the keys for each dangerous-goods course, and
                // every other value gives the C/D set key.
                if (Student.category_type <= 1)
                    info.TicketCategory = Language.Instance.Get("Lesson.ComplectAB", "Комплект «А» и «В»");
                else if (Student.category_type == 7)
                    info.TicketCategory = Language.Instance.Get("Lesson.ComplectDOPOG", "Опасные грузы");
                else if (Student.category_type == 8)
                    info.TicketCategory = Language.Instance.Get("Lesson.ComplectDOPOG_CISTERN", "Опасные грузы: спец. курс по перевозке грузов в цистернах");
                else if (Student.category_type == 9)
                    info.TicketCategory = Language.Instance.Get("Lesson.ComplectDOPOG_Class1", "Опасные грузы: спец. курс по перевозке грузов класса 1");
                else if (Student.category_type == 10)
                    info.TicketCategory = Language.Instance.Get("Lesson.ComplectDOPOG_Class7", "Опасные грузы: спец. курс по перевозке грузов класса 7");
                else
                    info.TicketCategory = Language.Instance.Get("Lesson.ComplectCD", "Комплект «C» и «D»");

                // The same list goes by ref to both ticket generations, so whatever the first call
                // records in it is seen by the second.
                IList<Guid> excludeQuestionsList = new List<Guid>();

                Stopwatch mainTicketStopwatch = Stopwatch.StartNew();
                // Client must resolve here, because the generated ticket is stored on it directly.
                Client.Ticket = Database.GenerateNewTicket(Student.category_type, ref excludeQuestionsList, info.TestProcedure);
                mainTicketStopwatch.Stop();
                LogGeneratedTicket("Main", Client.Ticket, mainTicketStopwatch.ElapsedMilliseconds);

                // Only Category_CD gets a bonus ticket; other procedures log the bonus as skipped.
                if (info.TestProcedure == SharedNetExam.e_test_procedures.Category_CD)
                {
                    Stopwatch bonusTicketStopwatch = Stopwatch.StartNew();
                    Client.TicketBonus = Database.GenerateNewTicket(Student.category_type, ref excludeQuestionsList, info.TestProcedure);
                    bonusTicketStopwatch.Stop();
                    LogGeneratedTicket("Bonus", Client.TicketBonus, bonusTicketStopwatch.ElapsedMilliseconds);
                }
                else
                {
                    DiagnosticsLogger.Info("CLIENT REGISTRATION TICKET Kind=Bonus; LessonId={0}; ClientId={1}; Result=Skipped; Procedure={2}",
                        _ID,
                        Client == null ? string.Empty : Client.ID,
                        info.TestProcedure);
                }

                // TimeOut shows the full limit right away; _examTimeOut keeps it for the tick
                // arithmetic once the client reports ProcessingTicket and the countdown starts.
                TimeOut = info.TimeOut;
                _examTimeOut = info.TimeOut;
                if (Client != null)
                {
                    // Sends the ClientInfo through the callback contract, timed and logged by
                    // MeasureCallback, which rethrows any failure.
                    MeasureCallback("ItIsYou", () => Client.CallbackContract.ItIsYou(info));
                }

                // Re-reads the student combos in every container so the student just taken drops
                // out of the other lessons' lists.
                UpdateStudentsListBindings();
            }
            finally
            {
                // Runs even when registration fails, so every BEGIN log line gets a matching END.
                registrationStopwatch.Stop();
                DiagnosticsLogger.Info("CLIENT REGISTRATION END LessonId={0}; ClientId={1}; StudentId={2}; ElapsedMs={3}; ThreadId={4}",
                    _ID,
                    Client == null ? string.Empty : Client.ID,
                    Student == null ? Guid.Empty : Student.id,
                    registrationStopwatch.ElapsedMilliseconds,
                    Thread.CurrentThread.ManagedThreadId);
            }
        }

        /// <summary>
        /// Logs the size of a generated ticket. A null ticket or null question list gives zeros
        /// throughout, and null answer or image members count as zero. Example: two questions with
        /// 4 and 3 answers, one with a 1000-byte image, give Answers=7 and ImageBytes=1000.
        /// </summary>
        private void LogGeneratedTicket(string kind, TicketContract ticket, long elapsedMs)
        {
            int questionCount = ticket == null || ticket.Questions == null ? 0 : ticket.Questions.Count;
            int answerCount = ticket == null || ticket.Questions == null
                ? 0
                : ticket.Questions.Sum(q => q.Answers == null ? 0 : q.Answers.Count);
            long imageBytes = ticket == null || ticket.Questions == null
                ? 0
                : ticket.Questions.Sum(q => q.Image == null ? 0L : q.Image.LongLength);
            long bigImageBytes = ticket == null || ticket.Questions == null
                ? 0
                : ticket.Questions.Sum(q => q.BigImage == null ? 0L : q.BigImage.LongLength);

            DiagnosticsLogger.Info("CLIENT REGISTRATION TICKET Kind={0}; LessonId={1}; ClientId={2}; ElapsedMs={3}; TicketNull={4}; Questions={5}; Answers={6}; ImageBytes={7}; BigImageBytes={8}; TotalImageBytes={9}; ThreadId={10}",
                kind,
                _ID,
                Client == null ? string.Empty : Client.ID,
                elapsedMs,
                ticket == null,
                questionCount,
                answerCount,
                imageBytes,
                bigImageBytes,
                imageBytes + bigImageBytes,
                Thread.CurrentThread.ManagedThreadId);
        }

        /// <summary>
        /// Forces each container's student combo to re-read SelectedItem and then ItemsSource from
        /// their bindings, logging the state before and after each step. A null Containers list
        /// skips it all.
        /// </summary>
        private void UpdateStudentsListBindings()
        {
            if (LessonContainer.Containers != null)
                LessonContainer.Containers.ForEach(c =>
                    {
                        LogStudentBindingState("BeforeSelectedItem", c);
                        var bindingSelectedItem = c.cbStudents.GetBindingExpression(System.Windows.Controls.Primitives.Selector.SelectedItemProperty);
                        if (bindingSelectedItem != null)
                            bindingSelectedItem.UpdateTarget();
                        LogStudentBindingState("AfterSelectedItem", c);

                        var bindingItemsSource = c.cbStudents.GetBindingExpression(System.Windows.Controls.ItemsControl.ItemsSourceProperty);
                        if (bindingItemsSource != null)
                            bindingItemsSource.UpdateTarget();
                        LogStudentBindingState("AfterItemsSource", c);
                    });
        }

        /// <summary>
        /// Logs one container's view of its lesson. Missing lessons, students or groups are logged
        /// as null or Guid.Empty. ContainerId is a hash code, so it only tells instances apart
        /// within one run.
        /// </summary>
        private void LogStudentBindingState(string stage, LessonContainer container)
        {
            var ownerLesson = container.DataContext as Lesson;
            var selectedStudent = container.cbStudents.SelectedItem as DataAccess.DB.Entities.Student;

            DiagnosticsLogger.Info(
                "STUDENT BINDING Stage={0}; InitiatorLessonId={1}; ContainerId={2}; LessonId={3}; StudentId={4}; SelectedStudentId={5}; GroupId={6}; ItemsCount={7}; IsEnabled={8}; ThreadId={9}",
                stage,
                _ID,
                container.GetHashCode(),
                ownerLesson == null ? null : ownerLesson.Name,
                ownerLesson == null || ownerLesson.Student == null ? Guid.Empty : ownerLesson.Student.id,
                selectedStudent == null ? Guid.Empty : selectedStudent.id,
                Group == null ? Guid.Empty : Group.id,
                container.cbStudents.Items.Count,
                ownerLesson == null ? (bool?)null : ownerLesson.IsEnabled,
                Thread.CurrentThread.ManagedThreadId);
        }

        /// <summary>
        /// Notifies StudentsList so bindings run its getter again, which reloads and refilters the
        /// list.
        /// </summary>
        public void RefreshStudentsList()
        {
            ExecutePropertyChanged("StudentsList");
        }

        /// <summary>
        /// Announces every member that derives from the client's status. ImageStatus and
        /// TestingStatusString read IsConnected, which stops and resets the timers when the client
        /// is gone.
        /// </summary>
        public void UpdateState()
        {
            ExecutePropertyChanged("Client");
            ExecutePropertyChanged("ImageStatus");
            ExecutePropertyChanged("TestingStatusString");
            ExecutePropertyChanged("Time");
            ExecutePropertyChanged("BonusTime");
            ExecutePropertyChanged("TimeCaptionString");
            ExecutePropertyChanged("BonusTimeCaption");
        }

        /// <summary>
        /// Searched again in the client manager on every access; null when no client has this id.
        /// Two reads in a row can give different results if that list changes in between.
        /// </summary>
        public NetExamService.NetExamClient Client
        {
            get
            {
                return NetExamService.NetExamClientManager.Clients.FirstOrDefault(c => c.ID == _ID);
            }
        }

        public String Name
        {
            get
            {
                return _ID;
            }
        }

        /// <summary>
        /// True only while the client's channel is Opened. Otherwise the getter stops both timers
        /// and clears the times, so any binding that reads it is enough to reset a lesson whose
        /// client has dropped.
        /// </summary>
        public Boolean IsConnected
        {
            get
            {
                bool value = Client != null && Client.State == CommunicationState.Opened;
                if (!value)
                {
                    StopTimeOut();
                    StopBonusTimeOut();
                    ResetTimeOuts();
                }
                return value;
            }
        }

        /// <summary>
        /// Creates a new BitmapImage from a pack resource on every read. Statuses without a case,
        /// such as Interrupted, give null.
        /// </summary>
        public BitmapImage ImageStatus
        {
            get
            {
                // IsConnected is false whenever Client is null, so the second test never decides
                // the branch.
                if (!IsConnected || Client == null)
                {
                    return new BitmapImage(new Uri("/NetExam;component/Pics/rmk_off.png", UriKind.Relative));
                }
                else
                {
                    switch (Client.ClientTestiongStatus)
                    {
                        case ClientTestiongStatus.None:
                            return new BitmapImage(new Uri("/NetExam;component/Pics/rmk_on.png", UriKind.Relative));
                        case ClientTestiongStatus.ProcessingTicket:
                        case ClientTestiongStatus.ProcessingTicketBonus:
                            return new BitmapImage(new Uri("/NetExam;component/Pics/rmk_exam.png", UriKind.Relative));
                        case ClientTestiongStatus.Success:
                            return new BitmapImage(new Uri("/NetExam;component/Pics/rmk_right.png", UriKind.Relative));
                        case ClientTestiongStatus.Fail:
                            return new BitmapImage(new Uri("/NetExam;component/Pics/rmk_wrong.png", UriKind.Relative));
                        case ClientTestiongStatus.WatchTheSlides:
                            return new BitmapImage(new Uri("/NetExam;component/Pics/rmk_wait.png", UriKind.Relative));
                        case ClientTestiongStatus.WaitItIsYou:
                            return new BitmapImage(new Uri("/NetExam;component/Pics/rmk_wait.png", UriKind.Relative));
                        case ClientTestiongStatus.Examination:
                            return new BitmapImage(new Uri("/NetExam;component/Pics/rmk_exam.png", UriKind.Relative));
                        case ClientTestiongStatus.Finished:
                            return new BitmapImage(new Uri("/NetExam;component/Pics/rmk_exam.png", UriKind.Relative));
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Label for the current state. Disconnected lessons get the no-connection text; None,
        /// Interrupted and any other status without a case fall through to the default ready text
        /// below.
        /// </summary>
        public String TestingStatusString
        {
            get
            {
                if (!IsConnected)
                    return Language.Instance.Get("Lesson.NoConnection", "Нет соединения");
                else
                {
                    switch (Client.ClientTestiongStatus)
                    {
                        case ClientTestiongStatus.Fail:
                            return Language.Instance.Get("Lesson.Fail", "Оценка: не сдал");
                        case ClientTestiongStatus.ProcessingTicket:
                            return Language.Instance.Get("Lesson.ProcessingTicket", "Тестирование");
                        case ClientTestiongStatus.ProcessingTicketBonus:
                            return Language.Instance.Get("Lesson.ProcessingTicketBonus", "Тестирование: доп. вопросы");
                        case ClientTestiongStatus.Success:
                            return Language.Instance.Get("Lesson.Success", "Оценка: cдал");
                        case ClientTestiongStatus.WatchTheSlides:
                            return Language.Instance.Get("Lesson.ViewInfo", "Ознакомление с инструкцией");
                        case ClientTestiongStatus.WaitItIsYou:
                            return Language.Instance.Get("Lesson.WaitItIsYou", "Подтверждение данных");
                        case ClientTestiongStatus.Finished:
                            return Language.Instance.Get("Lesson.ReadTheoryArticles", "Изучение теории");
                        case ClientTestiongStatus.Examination:
                            return Language.Instance.Get("Lesson.WithoutMark", "Без оценки");


                    }
                }

                return Language.Instance.Get("Lesson.Default", "Готов к работе");
            }
        }

        /// <summary>
        /// Student and ticket state for this lesson; _group and _studentList are static, so all
        /// lessons share one selected group and one cached student list.
        /// </summary>
        private DataAccess.DB.Entities.Student _student = null;
        private DataAccess.DB.Entities.Ticket _ticket = null;
        static DataAccess.DB.Entities.Group _group = null;
        static List<DataAccess.DB.Entities.Student> _studentList = null;
        private List<DataAccess.DB.Entities.Ticket> _ticketList = null;
        /// <summary>
        /// Overridden to true by the constructor.
        /// </summary>
        private bool _IsEnabled = false;
        private bool _IsOk = false;

        /// <summary>
        /// Changes of student are logged, and clearing a student also logs the call stack. The
        /// ticket list is reloaded for the new student, or emptied when there is none, and IsOk and
        /// Student are announced.
        /// </summary>
        public DataAccess.DB.Entities.Student Student
        {
            get
            {
                return _student;
            }
            set
            {
                if (_student != value)
                {
                    var client = Client;
                    DiagnosticsLogger.Info("STUDENT CHANGE LessonId={0}; OldStudentId={1}; NewStudentId={2}; GroupId={3}; IsEnabled={4}; IsOk={5}; IsSave={6}; ClientStatus={7}; ThreadId={8}; DispatcherAccess={9}",
                        _ID,
                        _student == null ? Guid.Empty : _student.id,
                        value == null ? Guid.Empty : value.id,
                        Group == null ? Guid.Empty : Group.id,
                        _IsEnabled,
                        _IsOk,
                        IsSave,
                        client == null ? null : client.ClientTestiongStatus.ToString(),
                        Thread.CurrentThread.ManagedThreadId,
                        Dispatcher.CheckAccess());

                    if (_student != null && value == null)
                    {
                        DiagnosticsLogger.Warn("STUDENT RESET LessonId={0}; OldStudentId={1}; Stack={2}", _ID, _student.id, Environment.StackTrace);
                    }
                }

                // IsOk survives only when the very same object is assigned again. Example: a
                // different object with the same id passes this check, but the reference test
                // below still sets IsOk to false.
                if (_student != null && value != null && _IsOk)
                    _IsOk = _student.id == value.id;

                if (_student != value)
                {
                    _IsOk = false;
                }

                // Writes the backing field, not IsOk, so IsEnabled is not touched here.
                _student = value;

                if (_student == null)
                {
                    // An empty list rather than null keeps the bound ticket list valid.
                    TicketList = new List<DataAccess.DB.Entities.Ticket>();
                }
                else
                {
                    update_ticketList();
                }

                ExecutePropertyChanged("IsOk");
                ExecutePropertyChanged("Student");
            }
        }

        /// <summary>
        /// Plain storage; nothing in this class keeps it in step with Client.Ticket.
        /// </summary>
        public DataAccess.DB.Entities.Ticket Ticket
        {
            get
            {
                return _ticket;
            }
            set
            {
                _ticket = value;
            }
        }

        /// <summary>
        /// Reloads the shared _studentList. Without a group it takes all non-archived students,
        /// either those in categories 7 to 10 when the hazardous-materials option is checked or all
        /// the others. With a group it takes that group's non-archived students. It queries the
        /// database on each call.
        /// </summary>
        protected static void update_studentList(DataAccess.DB.Entities.Group group)
        {
            if (group == null)
            {
                if (LessonControl.Current.ctrlLessonSettings.rbHazardousMaterials.IsChecked == true)
                    _studentList = Database.Entity.Students.Where(s => !s.IsArchive &&
                            (s.category_type == 7 || s.category_type == 8 || s.category_type == 9 || s.category_type == 10)).ToList();
                else
                    _studentList = Database.Entity.Students.Where(s => !s.IsArchive &&
                            (s.category_type != 7 && s.category_type != 8 && s.category_type != 9 && s.category_type != 10)).ToList();
            }
            else
                _studentList = group.Students.Where(s => !s.IsArchive).ToList();
        }

        /// <summary>
        /// Static, so one selected group applies to every lesson.
        /// </summary>
        public static DataAccess.DB.Entities.Group Group
        {
            get
            {
                return _group;
            }
            set
            {
                _group = value;
            }
        }

        /// <summary>
        /// Lists the students this lesson may pick, sorted by last name. Students held by another
        /// registered lesson are left out. Example: if lesson "A" holds student S, S is hidden on
        /// lesson "B" but still listed on "A", so A's own selection stays valid.
        /// </summary>
        public List<DataAccess.DB.Entities.Student> StudentsList
        {
            get
            {
                // A deferred query over LessonControl.Current.Lessons; it is enumerated again
                // inside Any for each student below.
                var lessons = (from l in LessonControl.Current.Lessons
                               where !l.IsEnabled && l.Student != null
                               select new { Name = l.Name, Student_id = l.Student.id });

                update_studentList(Group);

                return
                (from s in _studentList
                 where
                     !lessons.Any(l => l.Student_id == s.id && (Name != l.Name))
                 orderby s.lastName
                 select s).ToList();
            }
        }

        /// <summary>
        /// Announces TicketList on every assignment, even when the same list is set again.
        /// </summary>
        public List<DataAccess.DB.Entities.Ticket> TicketList
        {
            get
            {
                return _ticketList;
            }
            set
            {
                _ticketList = value;
                ExecutePropertyChanged("TicketList");
            }
        }

        /// <summary>
        /// Picks the category and procedure from the settings. With hazardous materials checked,
        /// course index 0 to 3 maps to category 7 to 10 and the matching DOPOG procedure, and any
        /// other index keeps category 0 and Category_AB. With the PDD option checked, index 1
        /// selects Category_CD and anything else Category_AB, and the category comes from the
        /// student (0 without one).
        /// </summary>
        protected void update_ticketList()
        {
            SharedNetExam.e_test_procedures proc = SharedNetExam.e_test_procedures.Category_AB;
            int category_type = 0;

            if (LessonControl.Current.ctrlLessonSettings.rbHazardousMaterials.IsChecked == true)
            {
                if (LessonControl.Current.ctrlLessonSettings.cbMethodCource.SelectedIndex == 0)
                {
                    category_type = 7;
                    proc = SharedNetExam.e_test_procedures.DOPOG_Category;
                }
                else
                    if (LessonControl.Current.ctrlLessonSettings.cbMethodCource.SelectedIndex == 1)
                    {
                        category_type = 8;
                        proc = SharedNetExam.e_test_procedures.DOPOG_Category_CISTERN;
                    }
                    else
                        if (LessonControl.Current.ctrlLessonSettings.cbMethodCource.SelectedIndex == 2)
                        {
                            category_type = 9;
                            proc = SharedNetExam.e_test_procedures.DOPOG_Category_CLASS_1;
                        }
                        else
                            if (LessonControl.Current.ctrlLessonSettings.cbMethodCource.SelectedIndex == 3)
                            {
                                category_type = 10;
                                proc = SharedNetExam.e_test_procedures.DOPOG_Category_CLASS_7;
                            }
            }
            else
                if (LessonControl.Current.ctrlLessonSettings.rbPDD.IsChecked == true)
                {
                    proc = LessonControl.Current.ctrlLessonSettings.cbMethodCource.SelectedIndex == 1 ? SharedNetExam.e_test_procedures.Category_CD : SharedNetExam.e_test_procedures.Category_AB;
                    category_type = Student != null ? Student.category_type : 0;
                }

            TicketList = Database.GetTicketByCategory(Database.Entity, category_type, proc);
        }

        /// <summary>
        /// True while the lesson is free to pick a student; ExecuteRegistration sets it to false,
        /// and Stop, Unregister and IsOk = false set it back.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            private set
            {
                _IsEnabled = value;
                ExecutePropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Setting false also frees the lesson; setting true leaves IsEnabled as it is. No
        /// notification is raised here, while the Student setter does announce IsOk.
        /// </summary>
        public bool IsOk
        {
            get
            {
                return _IsOk;
            }
            set
            {
                _IsOk = value;

                if (!_IsOk)
                    IsEnabled = true;
            }
        }

        /// <summary>
        /// Only acts on a connected client that is not already None. It stops both countdowns,
        /// tells the client to stop, sets its status to None, clears its tickets and blocks, frees
        /// the lesson and refreshes the student combos.
        /// </summary>
        internal void Stop()
        {
            if (IsConnected && Client.ClientTestiongStatus != ClientTestiongStatus.None)
            {
                StopTimeOut();
                StopBonusTimeOut();
                MeasureCallback("Stop", () => Client.CallbackContract.Stop());
                Client.ClientTestiongStatus = ClientTestiongStatus.None;
                // Client is looked up again here, so this test covers a client that left the list
                // after the calls above.
                if (Client != null)
                {
                    Client.Ticket = null;
                    Client.Blocks = new List<int>();
                    Client.TicketBonus = null;
                }

                IsEnabled = true;
                UpdateStudentsListBindings();
            }
        }

        /// <summary>
        /// Saves the finished exam. It records the remaining main time, the bonus time, the count
        /// of active blocks and the attempt number in the archive, then saves the lesson. IsSave
        /// becomes true only after both writes succeed. Failures are logged with the full exception
        /// and rethrown.
        /// </summary>
        public void Save(DataAccess.DB.Entities.Exam exam)
        {
            Stopwatch saveStopwatch = Stopwatch.StartNew();
            DiagnosticsLogger.Info("BASELINE Save begin. LessonId={0}; ClientId={1}", _ID, Client == null ? string.Empty : Client.ID);
            try
            {
                DiagnosticsLogger.Info("STUDENT SAVE LessonId={0}; StudentId={1}; ExamId={2}; GroupId={3}; IsEnabled={4}; IsOk={5}; IsSave={6}; ThreadId={7}",
                    _ID,
                    Student == null ? Guid.Empty : Student.id,
                    exam == null ? Guid.Empty : exam.id,
                    Group == null ? Guid.Empty : Group.id,
                    _IsEnabled,
                    _IsOk,
                    IsSave,
                    Thread.CurrentThread.ManagedThreadId);

                // Prefers TimeOut; when it is null, recomputes remaining time from the stopwatch,
                // or uses zero without one. Negative values are clamped. Example: 20:00 limit and
                // 21:00 elapsed give -1:00, stored as zero.
                TimeSpan examTime = TimeOut ?? (_examStopwatch == null ? TimeSpan.Zero : _examTimeOut - _examStopwatch.Elapsed);
                if (examTime < TimeSpan.Zero)
                    examTime = TimeSpan.Zero;

                if (!TimeOut.HasValue)
                {
                    DiagnosticsLogger.Warn("Save uses calculated remaining time because TimeOut is null. LessonId={0}; RemainingTime={1}", _ID, examTime);
                }

                // Count of TicketActiveBlocks, with 0 as the fallback passed to Return.
                int questionD = Client.TicketActiveBlocks.If(x => x.Any()).Return(x => x.Count, 0);
                int testingNum = Database.ComputeTestingNum(this, exam);

                ExamService.AddArchiveEntry(examTime, BonusTimeOut, exam, Student, questionD, testingNum);

                Database.LessonSave(this, exam);
                IsSave = true;
            }
            catch (Exception ex)
            {
                DiagnosticsLogger.Error(ex, "STUDENT SAVE ERROR LessonId={0}; StudentId={1}; ExamId={2}; Exception={3}",
                    _ID,
                    Student == null ? Guid.Empty : Student.id,
                    exam == null ? Guid.Empty : exam.id,
                    ex.ToString());
                throw;
            }
            finally
            {
                saveStopwatch.Stop();
                DiagnosticsLogger.Info("BASELINE Save end. LessonId={0}; ElapsedMs={1}", _ID, saveStopwatch.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// Runs a client callback synchronously, logging thread and synchronization context before
        /// it and elapsed milliseconds after it. Exceptions are logged and rethrown unchanged.
        /// </summary>
        private void MeasureCallback(string operation, Action callback)
        {
            Stopwatch callbackStopwatch = Stopwatch.StartNew();
            DiagnosticsLogger.Info("CLIENT CALLBACK BEGIN Operation={0}; LessonId={1}; ClientId={2}; ThreadId={3}; IsThreadPool={4}; SyncContext={5}",
                operation,
                _ID,
                Client == null ? string.Empty : Client.ID,
                Thread.CurrentThread.ManagedThreadId,
                Thread.CurrentThread.IsThreadPoolThread,
                SynchronizationContext.Current == null ? "null" : SynchronizationContext.Current.GetType().FullName);
            try
            {
                callback();
            }
            catch (Exception ex)
            {
                DiagnosticsLogger.Error(ex, "CLIENT CALLBACK ERROR Operation={0}; LessonId={1}; ClientId={2}",
                    operation,
                    _ID,
                    Client == null ? string.Empty : Client.ID);
                throw;
            }
            finally
            {
                callbackStopwatch.Stop();
                DiagnosticsLogger.Info("CLIENT CALLBACK END Operation={0}; LessonId={1}; ClientId={2}; ElapsedMs={3}; ThreadId={4}",
                    operation,
                    _ID,
                    Client == null ? string.Empty : Client.ID,
                    callbackStopwatch.ElapsedMilliseconds,
                    Thread.CurrentThread.ManagedThreadId);
            }
        }

        /// <summary>
        /// Cleared at registration and set by a successful Save.
        /// </summary>
        public bool IsSave { get; set; }

        /// <summary>
        /// Decides pass or fail for one attempt. If any answer of this attempt is a bonus answer,
        /// every bonus answer must be correct. Otherwise wrong main answers are counted: metodik 1
        /// needs fewer than errorCount, and any other value allows up to errorCount. Example:
        /// errorCount 2 and 2 wrong fail under metodik 1 and pass otherwise.
        /// </summary>
        public static bool ExamIsCorrect(DataAccess.DB.Entities.Exam exam, DataAccess.DB.Entities.Student student, Int32 testing_num = 1)
        {
            if (exam.ExamStudents.Where(s => s.Student.id == student.id && s.testing_num == testing_num).Any(e => e.isBonus))
                return exam.ExamStudents.Where(s => s.Student.id == student.id && s.isBonus && s.testing_num == testing_num).Count(e => !e.isCorrect) == 0;
            else
                if (exam.metodik == 1)
                return exam.ExamStudents.Where(s => s.Student.id == student.id && !s.isBonus && s.testing_num == testing_num).Count(s => !s.isCorrect) < exam.errorCount;
            else
                return exam.ExamStudents.Where(s => s.Student.id == student.id && !s.isBonus && s.testing_num == testing_num).Count(s => !s.isCorrect) <= exam.errorCount;
        }

        /// <summary>
        /// The student's rows for one attempt, each mapped through
        /// Database.ResolveExamStudentQuestion.
        /// </summary>
        private static List<Database.ResolvedExamStudentQuestion> ResolveExamStudentQuestions(DataAccess.DB.Entities.Exam exam, DataAccess.DB.Entities.Student student, Int32 testingNum)
        {
            return exam.ExamStudents
                .Where(e => e.Student.id == student.id && e.testing_num == testingNum)
                .Select(e => Database.ResolveExamStudentQuestion(e))
                .ToList();
        }

        /// <summary>
        /// Cuts count characters starting at startIndex. A null or empty name gives the fallback,
        /// and a name no longer than startIndex + count is returned whole. Example: start 1, count
        /// 7 returns an 8-character name unchanged and trims a 12-character name to its first and
        /// last four characters.
        /// </summary>
        private static string RemoveTicketNamePart(string ticketName, int startIndex, int count, string fallback)
        {
            if (string.IsNullOrEmpty(ticketName))
                return fallback;

            if (ticketName.Length <= startIndex + count)
                return ticketName;

            return ticketName.Remove(startIndex, count);
        }

        /// <summary>
        /// Finds the main question with the given original number. Without one, the fallback is the
        /// block number originalNum / 5 + 1; for example, 10 gives "3".
        /// </summary>
        private static string ExtractResolvedTicketName(List<Database.ResolvedExamStudentQuestion> questions, int originalNum)
        {
            var question = questions.FirstOrDefault(q => !q.ExamStudent.isBonus && q.OriginalNum == originalNum);
            return RemoveTicketNamePart(question == null ? null : question.TicketName, 1, 7, (originalNum / 5 + 1).ToString());
        }

        /// <summary>
        /// Dangerous-goods procedures name the ticket after the first main question, minus its
        /// first 7 characters. Other procedures join four parts, one for each block of five
        /// questions (original numbers 0, 5, 10, 15). With no resolved questions that gives "1 2 3
        /// 4".
        /// </summary>
        public static string ExtractTicketName(DataAccess.DB.Entities.Exam exam, DataAccess.DB.Entities.Student student, Int32 testing_num, SharedNetExam.e_test_procedures testProcedure)
        {
            if (testProcedure == SharedNetExam.e_test_procedures.DOPOG_Category ||
               testProcedure == SharedNetExam.e_test_procedures.DOPOG_Category_CISTERN ||
               testProcedure == SharedNetExam.e_test_procedures.DOPOG_Category_CLASS_1 ||
               testProcedure == SharedNetExam.e_test_procedures.DOPOG_Category_CLASS_7)
            {
                var question = ResolveExamStudentQuestions(exam, student, testing_num).FirstOrDefault(q => !q.ExamStudent.isBonus);
                return RemoveTicketNamePart(question == null ? null : question.TicketName, 0, 7, "Билет");
            }
            else
            {
                var questions = ResolveExamStudentQuestions(exam, student, testing_num);
                return string.Format("{0} {1} {2} {3}",
                ExtractResolvedTicketName(questions, 0),
                ExtractResolvedTicketName(questions, 5),
                ExtractResolvedTicketName(questions, 10),
                ExtractResolvedTicketName(questions, 15)
                );
            }
        }

        /// <summary>
        /// True when the student has answers in any other exam dated earlier than this one whose
        /// instructor has UserType 1.
        /// </summary>
        public static bool IsReexamination(DataAccess.DB.Entities.Exam exam, DataAccess.DB.Entities.Student student)
        {
            return Database.Entity.ExamStudents.Where(es => es.Exam.id != exam.id && es.Exam.dt < exam.dt && es.Student.id == student.id && es.Exam.Instructor.UserType == 1).Any();
        }

        /// <summary>
        /// Cached label; empty means not yet computed for the current registration.
        /// </summary>
        private String _reexaminationString = "";
        /// <summary>
        /// Empty for the instructor control. Cleared when there is no student or current exam.
        /// Otherwise computed once and kept until ExecuteRegistration or the no-student case clears
        /// the cache.
        /// </summary>
        public String ReexaminationString
        {
            get
            {
                if (LessonControl.Current.LessonControlType == LessonControlType.Instructor)
                    return string.Empty;

                if (Student == null || LessonControl.Current.CurrectExam == null)
                {
                    _reexaminationString = "";
                    return string.Empty;
                }

                if (string.IsNullOrEmpty(_reexaminationString))
                    _reexaminationString = IsReexamination(LessonControl.Current.CurrectExam, Student) ? Language.Instance.Get("Lesson.Second", "Повторно") : Language.Instance.Get("Lesson.First", "Первично");

                return _reexaminationString;
            }
        }

        /// <summary>
        /// Only acts when a client exists. The lesson is always removed from the control's list,
        /// while the Shutdown callback is sent only when the client is connected and the lesson is
        /// free.
        /// </summary>
        public void Shutdown()
        {
            if (Client != null)
            {
                LessonControl.Current.Lessons.Remove(this);
                LessonControl.Current.UpdateData();

                if (IsConnected && IsEnabled)
                {
                    MeasureCallback("Shutdown", () => Client.CallbackContract.Shutdown());
                }
            }
        }

        /// <summary>
        /// Returns null for every student.
        /// </summary>
        public static Boolean? LastExamCorrect(DataAccess.DB.Entities.Student student)
        {
            return null;
        }
    }
}
