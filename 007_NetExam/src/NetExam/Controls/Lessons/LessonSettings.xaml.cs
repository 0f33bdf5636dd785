/*
 * Collects the parameters for a testing session, namely subject, method or course, time limit per
 * ticket, allowed errors, group and display options, and raises OnStartClick once they pass
 * validation. The subject radio buttons fill the method/course combo and reset the limits, and
 * changes to that combo enable or disable the limit fields. Group lists come from GroupService and
 * are filtered by the current user unless the control is in exam mode, which hides most fields and
 * skips validation. The last constructed instance is exposed through the static Current property.
 */
using Common.NetExam;
using Dorleria.IA_Testing;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.NetExam.Shared;
using Dorleria.NetExam.Shared.Extensions;
using Dorleria.Toolkit.WPF.Extensions;
using Dorleria.Toolkit.WPF.Localization;
using Microsoft.Practices.Unity;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NetExam.Controls
{
    /// <summary>
    /// Логика взаимодействия для LessonSettings.xaml
    /// </summary>
    public partial class LessonSettings
    {
        /// <summary>
        /// Per-instance item lists for cbMethodCource, localized when the control is constructed;
        /// index 0 and index 1 select the branches in cbMethodCource_SelectionChanged.
        /// </summary>
        private string[] MethodItems =
        {
            LocalizationService.Instance.GetValueOrDefault("LessonSettings.Old", "Старая методика"),
            LocalizationService.Instance.GetValueOrDefault("LessonSettings.New", "Новая методика")
        };

        private string[] CourseItems =
        {
            LocalizationService.Instance.GetValueOrDefault("LessonSettings.BaseCourse", "Базовый курс"),
            LocalizationService.Instance.GetValueOrDefault("LessonSettings.SpecialCourse", "Спец. курс по перевозке грузов в цистернах")
        };

        #region Common Limit
        /// <summary>
        /// Limits for the traffic-rules subject: the time per ticket must fall between 20 and 60,
        /// the error count defaults to 2 and must not exceed 20.
        /// </summary>
        private static int MinTime = 20;
        private static int MaxTime = 60;
        private static int Errors = 2;
        private static int MaxErrors = 20;
        #endregion

        #region Special Limit
        /// <summary>
        /// Static initializers run in textual order, so these copy the common values already set
        /// above: MinTimeSpecial is 20 and ErrorsSpecial is 2.
        /// </summary>
        private static int MinTimeSpecial = MinTime;
        private static int MaxTimeSpecial = MaxTime;
        private static int ErrorsSpecial = Errors;
        private static int MaxErrorsSpecial = MaxErrors;
        #endregion


        #region PROPS
        public static LessonSettings Current
        {
            get { return thisControl;}
        }

        private static LessonSettings thisControl;

        [Dependency]
        public IStudentService StudentService { get; set; }

        [Dependency]
        public IGroupService GroupService { get; set; }

        public event Action OnStartClick;

        private bool _isExam;
        /// <summary>
        /// Setting true collapses the time, error, display-option and group fields. Setting false
        /// only stores the flag and leaves visibility as it is.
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
                    txTimeOut.Visibility =
                        tbTimeOut.Visibility =
                            txMaxError.Visibility =
                                tbErrorCount.Visibility =
                                    chbShowErrors.Visibility =
                                    txGroup.Visibility =
                                    cbGroups.Visibility =
                                    chbGetNewTicket.Visibility =
                                        Visibility.Collapsed;
                }

                _isExam = value;
            }
        }
        #endregion PROPS

        #region Construct

        public LessonSettings()
        {
            // Dependencies are built up before InitializeComponent and before rbPDD.IsChecked is
            // set, because checking rbPDD runs rbPDD_Checked, which calls UpdateData and uses
            // GroupService.
            this.BuildUp();
            InitializeComponent();

            if (!this.IsInDesignMode())
            {
                txSettings.Text = LocalizationService.Instance.GetValueOrDefault("LessonSettings.Settings", "Параметры");

                rbPDD.Content = LocalizationService.Instance.GetValueOrDefault("LessonSettings.PDD", "Правила дорожного движения");
                rbHazardousMaterials.Content = LocalizationService.Instance.GetValueOrDefault("LessonSettings.DOPOG", "Опасные грузы");
                // In the excavator product edition, the second subject button is relabelled with
                // the excavator operator text.
                if (Dorleria.NetExam.Shared.CommonConfiguration.ProductEdition == SharedNetExam.ProductEdition.Excavator)
                {
                    rbHazardousMaterials.Content = LocalizationService.Instance.GetValueOrDefault("LessonSettings.Excavator", "Машинист экскаватора");
                }
                rbPDD.IsChecked = true;

                txMaxError.Text = LocalizationService.Instance.GetValueOrDefault("LessonSettings.MaxError", "Допустимое количество ошибок:");

                chbShowErrors.Content = LocalizationService.Instance.GetValueOrDefault("LessonSettings.ShowErrors", "Показывать результат в ходе тестирования");
                txGroup.Text = LocalizationService.Instance.GetValueOrDefault("LessonSettings.Group", "Группа:");
                chbGetNewTicket.Content = LocalizationService.Instance.GetValueOrDefault("LessonSettings.GetNewTicket", "Запрос нового теста");
                chbAllowAnswerAllQuestions.Content = LocalizationService.Instance.GetValueOrDefault("LessonSettings.AllowAnswerAllQuestions", "Игнорировать ошибки и продолжать тестирование");
                Btn_Start.Content = LocalizationService.Instance.GetValueOrDefault("LessonSettings.Start", "Начать сессию");
                chbShuffleAnswerOptions.Content = LocalizationService.Instance.GetValueOrDefault("LessonSettings.ShuffleAnswers", "Перемешивать варианты ответа на вопрос");

                // Current points at the most recently constructed instance outside design mode.
                thisControl = this;

                // Any exception from loading the group list is swallowed, so construction still
                // completes.
                try
                {
                    UpdateData();
                }
                catch
                {
                }
            }
        }
        #endregion

        private void Btn_Start_Click(object sender, RoutedEventArgs e)
        {
            // In exam mode all validation is skipped and the event is raised directly.
            if (IsExam == false)
            {
                int result;
                var isDOPOG = rbHazardousMaterials.IsChecked == true;
                int min = MinTime;
                int max = MaxTime;
                int ER = MaxErrors;

                // The time and error fields are validated only for traffic rules with the method
                // at index 0, or for hazardous materials. For example, a time of "15" fails
                // because it is below 20, "abc" fails to parse, and 21 errors exceeds the limit of
                // 20.
                if ((rbPDD.IsChecked == true && cbMethodCource.SelectedIndex == 0) || isDOPOG)
                {
                    
                    if (int.TryParse(tbTimeOut.Text, out result) == false || result < min || result > max)
                    {
                        MsgWindow.Show(MessageText.LessonIntupTimeOut);
                        return;
                    }
                    if(int.TryParse(tbErrorCount.Text, out result) == false || result < 0 || result > ER)
                    {
                        MsgWindow.Show(string.Format(MessageText.LessonIntupErrorCount, ER));
                        return;
                    }
                }
                // Outside exam mode a group must always be selected, whatever the subject.
                if (cbGroups.SelectedIndex == -1)
                {
                    MsgWindow.Show(MessageText.LessonSelectGroup);
                    return;
                }
            }

            if (OnStartClick != null) OnStartClick();
        }

        #region Public

        /// <summary>
        /// Clears both user-input flags, then reloads the group list only while traffic rules are
        /// selected; in exam mode a null user is passed instead of the current user.
        /// </summary>
        public void UpdateData()
        {
            tbTimeOut_user_input = false;
            tbErrorCount_user_input = false;

            var curUser = IsExam ? null : App.Current.CurrentUser;
            if (rbPDD.IsChecked == true)
            {
                cbGroups.ItemsSource = GroupService.SelectActiveGroupsWithStudents(curUser).ToList();
            }
        }
        
        #endregion Public

        /// <summary>
        /// Raised by every text change, including the defaults this class writes into the boxes,
        /// and cleared by UpdateData.
        /// </summary>
        private bool tbTimeOut_user_input = false;
        private bool tbErrorCount_user_input = false;
        private void tbTimeOut_TextChanged(object sender, TextChangedEventArgs e)
        {
            tbTimeOut_user_input = true;
        }

        private void tbErrorCount_TextChanged(object sender, TextChangedEventArgs e)
        {
            tbErrorCount_user_input = true;
        }

        /// <summary>
        /// For traffic rules, method 0 makes the limits editable and method 1 locks them and
        /// unchecks the allow-all option; both then reset the fields to 20 and 2. For hazardous
        /// materials, only course 0 resets the fields to the special defaults.
        /// </summary>
        private void cbMethodCource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (rbPDD.IsChecked == true)
            {
                if (cbMethodCource.SelectedIndex == 0)
                {
                    txTimeOut.Text = LocalizationService.Instance.GetValueOrDefault("LessonSettings.TicketMaxTime", "Максимальное время на билет:");
                    tbTimeOut.IsEnabled = tbErrorCount.IsEnabled = chbAllowAnswerAllQuestions.IsEnabled = true;
                }
                else if (cbMethodCource.SelectedIndex == 1)
                {
                    txTimeOut.Text = LocalizationService.Instance.GetValueOrDefault("LessonSettings.DefaultTicketTime", "Начальный лимит времени на билет:");
                    tbTimeOut.IsEnabled = tbErrorCount.IsEnabled = chbAllowAnswerAllQuestions.IsEnabled = false;
                    chbAllowAnswerAllQuestions.IsChecked = false;
                }
                tbTimeOut.Text = MinTime.ToString();
                tbErrorCount.Text = Errors.ToString();
            }
            else if (rbHazardousMaterials.IsChecked == true)
            {
                if (cbMethodCource.SelectedIndex == 0)
                {
                    tbTimeOut.Text = MinTimeSpecial.ToString();
                    tbErrorCount.Text = ErrorsSpecial.ToString();
                }
            }
        }

        private void rbPDD_Checked(object sender, RoutedEventArgs e)
        {
            // The null check covers the case where the handler fires during InitializeComponent,
            // before cbMethodCource has been assigned.
            if (cbMethodCource != null)
            {
                // Swapping the items and selecting index 0 may raise SelectionChanged, which
                // resets the fields; they are then set explicitly to 20 and 2 anyway.
                cbMethodCource.ItemsSource = MethodItems;
                cbMethodCource.SelectedIndex = 0;
                txMethodCource.Text = LocalizationService.Instance.GetValueOrDefault("LessonSettings.Method", "Методика:"); 
                tbTimeOut.Text = MinTime.ToString();
                tbErrorCount.Text = Errors.ToString();

                // The groups are reloaded, then the first group is selected. Index 0 on an empty
                // list leaves no selection.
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
                txMethodCource.Text = LocalizationService.Instance.GetValueOrDefault("LessonSettings.Course", "Курс:");
                tbTimeOut.Text = MinTimeSpecial.ToString();
                tbErrorCount.Text = ErrorsSpecial.ToString();
                // The limit fields are re-enabled, because traffic-rules method 1 may have
                // disabled them.
                tbTimeOut.IsEnabled = tbErrorCount.IsEnabled = chbAllowAnswerAllQuestions.IsEnabled = true;

                // UpdateData refills the groups only while rbPDD is still checked; otherwise the
                // first entry of the existing list is selected.
                UpdateData();
                cbGroups.SelectedIndex = 0;
            }
        }
    }
}
