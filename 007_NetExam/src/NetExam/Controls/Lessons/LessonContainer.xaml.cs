/*
 * Hosts one lesson slot, in which the operator picks a candidate, edits their form, starts
 * registration, stops the lesson or shuts the workstation down. The bound Lesson in DataContext
 * carries the state, and each button handler reads it before acting. Start and stop call
 * StudentService.SaveChanges around changes to the lesson, and stop also refreshes the group list
 * in LessonControl.Current. Every instance built outside design mode is added to the static
 * Containers list, and the combo box handlers keep a prompt text visible while no candidate is
 * selected.
 */
using Common.NetExam;
using Dorleria.IA_Testing;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.NetExam.Shared;
using Dorleria.NetExam.Shared.Extensions;
using Dorleria.Toolkit.WPF.Extensions;
using Microsoft.Practices.Unity;
using NetExamService;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NetExam.Controls.Crane;
using Dorleria.Toolkit.WPF.Localization;

namespace NetExam.Controls
{
    /// <summary>
    /// Логика взаимодействия для LessonContainer.xaml
    /// </summary>
    public partial class LessonContainer
    {
        /// <summary>
        /// Shared registry of the containers created at run time, created lazily by the first
        /// constructor that runs outside design mode.
        /// </summary>
        public static List<LessonContainer> Containers { get; set; }

        /// <summary>
        /// Marked for Unity property injection and used here only to persist student changes.
        /// </summary>
        [Dependency]
        public IStudentService StudentService { get; set; }

        #region Construct
        public LessonContainer()
        {
            InitializeComponent();

            // The localization lookups and the registration in Containers run only at run time, so
            // the designer shows the XAML defaults and adds nothing to the static list.
            if (!this.IsInDesignMode())
            {
                cbStudents.Text = LocalizationService.Instance.GetValueOrDefault("LessonContainer.Students_Crane", "Выберите кандидата");
                txFio.Text = LocalizationService.Instance.GetValueOrDefault("LessonContainer.Fio_Crane", "ФИО кандидата:");
                btSwitchOffRMK.Content = LocalizationService.Instance.GetValueOrDefault("LessonContainer.SwitchOffRM", "Выключить РМ");
                txBirthday.Text = LocalizationService.Instance.GetValueOrDefault("LessonContainer.Birthday", "Дата рождения:");
                txCategory.Text = LocalizationService.Instance.GetValueOrDefault("LessonContainer.Category", "Категория:");
                txPersonalNumber.Text = LocalizationService.Instance.GetValueOrDefault("LessonContainer.PersonalNumber", "Личный номер:");
                BtnSave.Content = LocalizationService.Instance.GetValueOrDefault("LessonContainer.Save", "Начать");
                BtnStop.Content = LocalizationService.Instance.GetValueOrDefault("LessonContainer.Stop", "Завершить");
                BtnEdit.Content = LocalizationService.Instance.GetValueOrDefault("LessonContainer.Edit", "Анкета");
                
                BtnEdit.Visibility = Visibility.Visible;
                BtnSave.Visibility = Visibility.Hidden;

                if (Containers == null) Containers = new List<LessonContainer>();
                Containers.Add(this);
            }
        }
        #endregion Construct

        #region Events

        /// <summary>
        /// Checks run in order and each failure shows a message and returns: the lesson must be
        /// connected, a candidate must be selected, and the candidate must not already be taken.
        /// Only then are changes saved, the student assigned and registration run.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            var lesson = DataContext as Lesson;
            if (!lesson.IsConnected)
            {
                MsgWindow.Show(MessageText.LessonIsNotConnect);
                return;
            }

            var curStudent = cbStudents.SelectedItem as Student;
            if (curStudent == null)
            {
                MsgWindow.Show(MessageText.LessonSelectStudent);
                return;
            }

            // Rejects the candidate when a lesson with a different name already holds the same
            // student Id and has IsEnabled false.
            if (LessonControl.Current.Lessons.Any(l => l.Student != null && l.Student.Id == curStudent.Id && l.Name != lesson.Name && l.IsEnabled == false))
            {
                MsgWindow.Show(MessageText.LessonStudentAlreadyExistInLessons);
                return;
            }

            StudentService.SaveChanges();
            lesson.Student = curStudent;

            if (lesson.Student != null)
                lesson.ExecuteRegistration();
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // After the edit dialog closes, the combo text is rewritten from the student's Name so
            // that an edited name shows at once.
            if (cbStudents.SelectedItem != null)
            {
                Forms.EditStudentForm.EditDialogShow(cbStudents.SelectedItem as Dorleria.NetExam.Infrastructure.Entities.Student);
                if (cbStudents.SelectedItem is Dorleria.NetExam.Infrastructure.Entities.Student)
                {
                    cbStudents.Text = (cbStudents.SelectedItem as Student).Name;
                }
            }
            else
            {
                MsgWindow.Show(MessageText.LessonSelectStudentForEdit_Crane);
            }
        }
        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            // A null DataContext makes the handler a no-op.
            var lesson = DataContext as Lesson;

            if (lesson == null) return;

            var messageToShow = "Прервать ?";
            // NetExamClientManager.Clients is a shared collection, so it is locked while the
            // client for this lesson's ClientID is looked up.
            lock (NetExamClientManager.Clients)
            {
                var client = NetExamClientManager.Clients.FirstOrDefault(c => c.ID == lesson.ClientID);
                if (client != null)
                {
                    // The prompt depends on the client's state: theory without a ticket gives the
                    // theory-stop text, a ticket without theory gives the lesson-stop text, and
                    // anything else or no client keeps the generic prompt.
                    if (client.Theory != null && client.Ticket == null)
                    {
                        messageToShow = MessageText.LessonStopTheory;
                    }
                    if (client.Theory == null && client.Ticket != null)
                    { messageToShow = MessageText.LessonStopLesson; }
                }
            }

            var result = MsgWindow.Show(messageToShow, "", MsgWindowType.YesNo);
            if (result == true)
            {
                // The flag is cleared on any confirmed stop, but stopping, saving and refreshing
                // the groups happen only while the lesson is connected.
                lesson.IsWaitingForNewLessonItem = false;

                if (lesson.IsConnected)
                {
                    lesson.Stop();
                    StudentService.SaveChanges();
                    LessonControl.Current.FeedGroupList();
                }
            }
        }
        private void cbStudents_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            var lesson = DataContext as Lesson;
            // An unconnected lesson returns silently, without the confirmation dialog.
            if (!lesson.IsConnected) return;
            var result = MsgWindow.Show(MessageText.LessonShutdownQuestion, "", MsgWindowType.YesNo);
            if (result == true)
            {
                lesson.Shutdown();
            }
        }
        private void cbStudents_Initialized(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// After the drop-down closes, the editable text box inside the combo gets a caret at
        /// position 0 with nothing highlighted.
        /// </summary>
        private void cbStudents_DropDownClosed(object sender, System.EventArgs e)
        {
            var cb = sender as System.Windows.Controls.ComboBox;
            if (cb != null)
            {
                var textBox = GetDescendantByType(cb, typeof(System.Windows.Controls.TextBox)) as System.Windows.Controls.TextBox;
                if (textBox != null)
                {
                    textBox.SelectionStart = 0;
                    textBox.SelectionLength = 0;
                }
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree for the first element whose runtime type equals
        /// the given type exactly, so derived types do not match. It returns null for a null
        /// element or when nothing matches.
        /// </summary>
        public static System.Windows.Media.Visual GetDescendantByType(System.Windows.Media.Visual element, System.Type type)
        {
            if (element == null)
            {
                return null;
            }
            if (element.GetType() == type)
            {
                return element;
            }
            System.Windows.Media.Visual foundElement = null;
            // Applying the template first makes the template's children, such as the TextBox
            // inside an editable ComboBox, exist before they are counted.
            if (element is System.Windows.FrameworkElement)
            {
                (element as System.Windows.FrameworkElement).ApplyTemplate();
            }
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(element); i++)
            {
                foundElement = GetDescendantByType((System.Windows.Media.VisualTreeHelper.GetChild(element, i) as System.Windows.Media.Visual), type);
                if (foundElement != null)
                {
                    break;
                }
            }
            return foundElement;
        }

        private void cbStudents_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {

        }
        /// <summary>
        /// When the selection is cleared, the prompt text is put back so the combo does not appear
        /// empty.
        /// </summary>
        private void CbStudents_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cbStudents.SelectedItem == null)
            {
                cbStudents.Text = "Выберите кандидата";
            }
        }

        private void CbStudents_OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The prompt is also restored when the combo becomes disabled with nothing selected.
            if (!cbStudents.IsEnabled && cbStudents.SelectedItem == null)
            {
                cbStudents.Text = "Выберите кандидата";
            }
        }

        #endregion Events      
    }
}
