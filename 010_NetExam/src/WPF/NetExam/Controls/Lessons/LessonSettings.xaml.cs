/*
 * Settings panel that configures a practice session before it starts, for either traffic rules
 * (PDD) or hazardous goods (DOPOG). The radio button handlers swap the method or course list and
 * default values, then call UpdateData to reload the group list. The selection-change handler
 * applies defaults for the chosen entry and restores that entry's remembered "ignore errors"
 * choice, which the checkbox click handler keeps in m_IgnoreErrors. The Start button checks the
 * inputs unless IsExam is set, then raises OnStartClick. The last constructed instance is exposed
 * through the static Current property.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common;
using Common.NetExam;
using NetExam.DB;
using NetExam.Forms;

namespace NetExam.Controls.Lessons
{
    public partial class LessonSettings : UserControl
    {
        /// <summary>
        /// One remembered "ignore errors" flag per list entry: the first MethodItems.Length slots
        /// belong to PDD methods, the rest to DOPOG courses, so 2 + 4 = 6 slots in all.
        /// </summary>
        private bool[] m_IgnoreErrors;
        public LessonSettings()
        {

            // Field initializers run before the constructor body, so MethodItems and CourseItems
            // are already filled here.
            m_IgnoreErrors = new bool[MethodItems.Length + CourseItems.Length];
            for (int i = 0; i < m_IgnoreErrors.Length; i++)
            {
                // Each entry starts with ignoring errors turned on until the user clears the
                // checkbox for that entry.
                m_IgnoreErrors[i] = true;
            }

            InitializeComponent();
            txSettings.Text = Common.Language.Instance.Get("LessonSettings.Settings", "Параметры");
            rbPDD.Content = Common.Language.Instance.Get("LessonSettings.PDD", "Правила дорожного движения");
            rbHazardousMaterials.Content = Common.Language.Instance.Get("LessonSettings.DOPOG", "Опасные грузы");
            // Set after InitializeComponent so that the PDD handler finds the combo box and fields
            // already created and can apply the PDD defaults.
            rbPDD.IsChecked = true;
            
            txMaxError.Text = Common.Language.Instance.Get("LessonSettings.MaxError", "Допустимое количество ошибок:");
            chbShowErrors.Content = Common.Language.Instance.Get("LessonSettings.ShowErrors", "Показывать результат в ходе тестирования");
            txGroup.Text = Common.Language.Instance.Get("LessonSettings.Group", "Группа:");
            chbGetNewTicket.Content = Common.Language.Instance.Get("LessonSettings.GetNewTicket", "Запрос нового теста");
            chbAllowAnswerAllQuestions.Content = Common.Language.Instance.Get("LessonSettings.AllowAnswerAllQuestions", "Игнорировать ошибки и продолжать тестирование");
            Btn_Start.Content = Common.Language.Instance.Get("LessonSettings.Start", "Начать сессию");
            chbShuffleAnswerOptions.Content = Common.Language.Instance.Get("LessonSettings.ShuffleAnswers", "Перемешивать варианты ответа на вопрос");
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                thisControl = this;
                // Any exception from this first group load is caught and ignored, so the control
                // is still constructed.
                try
                {
                    UpdateData();
                }
                catch
                {
                }
            }
        }

        public event Action OnStartClick;

        String[] MethodItems = new string[] { Common.Language.Instance.Get("LessonSettings.Old", "Старая методика"), Common.Language.Instance.Get("LessonSettings.New", "Действующая методика") };
        String[] CourseItems = new string[] { Common.Language.Instance.Get("LessonSettings.BaseCourse", "Базовый курс"), Common.Language.Instance.Get("LessonSettings.SpecialCourse", "Спец. курс по перевозке грузов в цистернах"), Common.Language.Instance.Get("LessonSettings.SpecialCourseClass1", "Спец. курс по перевозке грузов класса 1"), Common.Language.Instance.Get("LessonSettings.SpecialCourseClass7", "Спец. курс по перевозке грузов класса 7") };

        static int MinTime = 20;
        static int MaxTime = 60;
        static int Errors = 2;
        static int MaxErrors = 20;

        static int MinTimeSpecial = 45;
        static int MaxTimeSpecial = 135;
        static int ErrorsSpecial = 3;
        static int MaxErrorsSpecial = 25;

        static int MinTimeSpecialCistern = 30;
        static int ErrorsSpecialCistern = 2;
        static int MaxErrorsSpecialCistern = 15;

        bool _isExam;
        /// <summary>
        /// Setting this to true hides the time, error count, result display, group and new-ticket
        /// inputs, and Start then skips validation. Setting it to false does not show them again.
        /// </summary>
        public bool IsExam
        {
            get
            {
                return _isExam;
            }
            set
            {
                if (value)
                {
                    txTimeOut.Visibility = tbTimeOut.Visibility = txMaxError.Visibility = tbErrorCount.Visibility = chbShowErrors.Visibility = txGroup.Visibility = cbGroups.Visibility = chbGetNewTicket.Visibility = Visibility.Collapsed;
                }
                _isExam = value;
            }
        }

        /// <summary>
        /// Returns the most recently constructed instance outside design mode, or null if none has
        /// been constructed yet.
        /// </summary>
        public static LessonSettings Current => thisControl;

        private void Btn_Start_Click(object sender, RoutedEventArgs e)
        {
            if (!IsExam)
            {
                int time;
                var pdd = rbPDD.IsChecked == true;
                var dopog = rbHazardousMaterials.IsChecked == true;

                // For DOPOG, course index 0 uses the special limits and any other index uses the
                // cistern limits. For example, base course gives 25 errors and 45 to 135 minutes,
                // and other courses give 15 errors and 30 to 135 minutes.
                int maxErrors = dopog ? (cbMethodCource.SelectedIndex==0 ? MaxErrorsSpecial : MaxErrorsSpecialCistern) : MaxErrors;
                int minTime = dopog ? (cbMethodCource.SelectedIndex == 0 ? MinTimeSpecial : MinTimeSpecialCistern) : MinTime;
                int maxTime = dopog ? MaxTimeSpecial : MaxTime;

                // The time and error fields are checked only for the first PDD method or for any
                // DOPOG course. The second PDD method disables those fields, so it skips the
                // checks.
                if (pdd == true && cbMethodCource.SelectedIndex == 0 || dopog)
                {
                    // For example, a DOPOG base course with "30" in the time box fails the minimum
                    // of 45, and the base-course message is shown.
                    if (!Int32.TryParse(tbTimeOut.Text, out time) || time < minTime || time > maxTime)
                    {
                        var minstr = dopog && cbMethodCource.SelectedIndex == 0 ? MessageText.LessonIntupTimeOutDOPOGBase : MessageText.LessonIntupTimeOutDOPOGCourse;
                        MsgWindow.Show(dopog ? minstr : MessageText.LessonIntupTimeOut);
                        return;
                    }
                    // The same local variable is reused for the parsed error count, which must lie
                    // from 0 up to maxErrors.
                    if (!Int32.TryParse(tbErrorCount.Text, out time) || time < 0 || time > maxErrors)
                    {
                        MsgWindow.Show(string.Format(MessageText.LessonIntupErrorCount, maxErrors));
                        return;
                    }
                }
                // A group is required even when the time checks were skipped.
                if (cbGroups.SelectedIndex == -1)
                {
                    MsgWindow.Show(MessageText.LessonSelectGroup);
                    return;
                }
            }

            // Reached directly in exam mode, or after every check has passed.
            OnStartClick?.Invoke();
        }

        /// <summary>
        /// Reloads the group list for the checked subject, keeping only groups that have at least
        /// one non-archived student. PDD groups have no ticket category, and DOPOG groups have the
        /// DOPOG category. If neither radio button is checked, the list is left as it is.
        /// </summary>
        public void UpdateData()
        {
            if (rbPDD.IsChecked == true)
            {
                cbGroups.ItemsSource = Database.GroupsNoAchive.Where(g => !g.TicketCategories_id.HasValue && g.Students.Where(s=>s.IsArchive==false).Any());
            }
            else if (rbHazardousMaterials.IsChecked == true)
            {
                cbGroups.ItemsSource = Database.GroupsNoAchive.Where(g => (g.TicketCategories_id == Database.TicketCategories_DOPOG) && g.Students.Where(s=>s.IsArchive==false).Any());
            }
        }

        private void tbTimeOut_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void tbErrorCount_TextChanged(object sender, TextChangedEventArgs e)
        {
        }


        private void cbMethodCource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (rbPDD.IsChecked == true)
            {
                // Restores the flag remembered for this method, and falls back to true when
                // nothing is selected.
                chbAllowAnswerAllQuestions.IsChecked = (cbMethodCource.SelectedIndex >= 0 ? m_IgnoreErrors[cbMethodCource.SelectedIndex] : true);

                if (cbMethodCource.SelectedIndex == 0)
                {
                    txTimeOut.Text = Common.Language.Instance.Get("LessonSettings.TicketMaxTime", "Максимальное время на билет:");
                    tbTimeOut.IsEnabled = tbErrorCount.IsEnabled = chbAllowAnswerAllQuestions.IsEnabled = true;
                }
                else if (cbMethodCource.SelectedIndex == 1)
                {
                    txTimeOut.Text = Common.Language.Instance.Get("LessonSettings.DefaultTicketTime", "Начальный лимит времени на билет:");
                    // The second method uses fixed rules, so its inputs are locked and ignoring
                    // errors is shown as off. The stored flag for that slot is not changed.
                    tbTimeOut.IsEnabled = tbErrorCount.IsEnabled = chbAllowAnswerAllQuestions.IsEnabled = false;
                    chbAllowAnswerAllQuestions.IsChecked = false;
                }
                // Under PDD, both methods get the same defaults of 20 minutes and 2 errors.
                tbTimeOut.Text = MinTime.ToString();
                tbErrorCount.Text = Errors.ToString();
            }
            else if (rbHazardousMaterials.IsChecked == true)
            {
                // DOPOG flags are stored after the PDD ones. For example, course index 1 reads
                // slot 2 + 1 = 3.
                chbAllowAnswerAllQuestions.IsChecked = (cbMethodCource.SelectedIndex >= 0 ? m_IgnoreErrors[MethodItems.Length + cbMethodCource.SelectedIndex] : true);

                if (cbMethodCource.SelectedIndex == 0)
                {
                    tbTimeOut.Text = MinTimeSpecial.ToString();
                    tbErrorCount.Text = ErrorsSpecial.ToString();
                }
                else if (cbMethodCource.SelectedIndex > 1 || cbMethodCource.SelectedIndex < 4)
                {
                    tbTimeOut.Text = MinTimeSpecialCistern.ToString();
                    tbErrorCount.Text = ErrorsSpecialCistern.ToString();
                }                
            }
        }

        private void rbPDD_Checked(object sender, RoutedEventArgs e)
        {
            // Guards against the handler running before the combo box has been created.
            if (cbMethodCource != null)
            {
                cbMethodCource.ItemsSource = MethodItems;
                // Setting the index triggers the selection handler, which then restores the flag
                // and applies the per-method rules.
                cbMethodCource.SelectedIndex = 0;
                txMethodCource.Text = Common.Language.Instance.Get("LessonSettings.Method", "Методика:");
                tbTimeOut.Text = MinTime.ToString();
                tbErrorCount.Text = Errors.ToString();
                UpdateData();
                cbGroups.SelectedIndex = 0;
            }
        }

        private void rbHazardousMaterials_Checked(object sender, RoutedEventArgs e)
        {
            if (cbMethodCource != null)
            {
                cbMethodCource.ItemsSource = CourseItems;
                cbMethodCource.SelectedIndex = 0;
                txMethodCource.Text = Common.Language.Instance.Get("LessonSettings.Course", "Курс:");
                tbTimeOut.Text = MinTimeSpecial.ToString();
                tbErrorCount.Text = ErrorsSpecial.ToString();
                // Re-enables the inputs, because the second PDD method may have left them
                // disabled.
                tbTimeOut.IsEnabled = tbErrorCount.IsEnabled = chbAllowAnswerAllQuestions.IsEnabled = true;
                UpdateData();
                cbGroups.SelectedIndex = 0;
            }
        }

        private static LessonSettings thisControl;
   

        /// <summary>
        /// Stores the user's choice in the slot for the current subject and entry. Click is not
        /// raised when code sets IsChecked, so the restore in the selection handler does not
        /// overwrite stored values.
        /// </summary>
        private void chbAllowAnswerAllQuestions_Click(object sender, RoutedEventArgs e)
        {
            if (cbMethodCource.SelectedIndex >= 0)
            {
                // Treats an unknown (null) checkbox state as false.
                var ignoreErrors = chbAllowAnswerAllQuestions.IsChecked.HasValue && chbAllowAnswerAllQuestions.IsChecked.Value == true;
                if (rbPDD.IsChecked == true)
                {
                    m_IgnoreErrors[cbMethodCource.SelectedIndex] = ignoreErrors;
                }
                else if (rbHazardousMaterials.IsChecked == true)
                {
                    m_IgnoreErrors[MethodItems.Length + cbMethodCource.SelectedIndex] = ignoreErrors;
                }
            }
        }
    }
}
