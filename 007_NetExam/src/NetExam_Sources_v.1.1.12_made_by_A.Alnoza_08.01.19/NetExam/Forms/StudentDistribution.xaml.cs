/*
 * A modal window that lets the user tick students from a supplied list and checks that no more are
 * ticked than there are free lessons. GetStudents wraps each student in a CheckableStudent, sorted
 * by name, shows the window and returns the ticked students. The distribute button closes the
 * dialog only when the selection passes MaxSelectedCount, which is recomputed from the shared
 * lesson and client lists. Select-all and unselect-all change the wrappers' flags and then force
 * the list to redraw.
 */
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Shared;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.WPF.Localization;
using NetExam.Controls.Crane;
using NetExamService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace NetExam.Forms
{
    /// <summary>
    /// Interaction logic for StudentDistribution.xaml
    /// </summary>
    public partial class StudentDistribution : Window
    {
        public StudentDistribution()
        {
            InitializeComponent();
            // The free-place count is read once here, so this label does not change while the
            // window stays open.
            tbLessonsCount.Text = $"{LocalizationService.Instance.GetValueOrDefault("StudentDistribution.CountFree", "Количество свободных мест")}: {MaxSelectedCount}";
            txDistibution.Text = LocalizationService.Instance.GetValueOrDefault("StudentDistribution.CraneDistibution", "Распределение кандидатов");
            BtnUnselecAll.Content = LocalizationService.Instance.GetValueOrDefault("StudentDistribution.UnselecAll", "Снять выделение");
            BtnSelectAll.Content = LocalizationService.Instance.GetValueOrDefault("StudentDistribution.SelectAll", "Выделить всех");
            BtnCancel.Content = LocalizationService.Instance.GetValueOrDefault("StudentDistribution.Ok", "Отмена");
            BtnDistribute.Content = LocalizationService.Instance.GetValueOrDefault("StudentDistribution.Cancel", "Распределить");

        } 
        /// <summary>
        /// Counts lessons that are enabled and connected and whose client has neither Theory nor
        /// Ticket set. It is recomputed on every read. For example, 5 lessons with 3 enabled and
        /// connected, of which 2 clients are idle, gives 2.
        /// </summary>
        public int MaxSelectedCount
        {
            get
            {
                List<NetExam.Controls.Lesson> lessons = LessonControl.Current.Lessons;
                HashSet<string> clientIds;
                // Client IDs are copied into a HashSet while the shared Clients collection is
                // locked. The lesson scan that follows then runs outside the lock, with
                // constant-time lookups.
                lock (NetExamClientManager.Clients)
                {
                    clientIds = new HashSet<string>(NetExamClientManager.Clients.Where(c => c.Theory == null && c.Ticket == null).Select(s => s.ID));
                }

                return lessons.Count(l => l.IsEnabled && l.IsConnected && clientIds.Contains(l.ClientID));
            }
        }

        /// <summary>
        /// Closes the dialog with a true result only when at least one student is ticked and the
        /// total is within MaxSelectedCount. Otherwise a message is shown and the window stays
        /// open.
        /// </summary>
        private void BtnDistribute_Click(object sender, RoutedEventArgs e)
        {
            var students = lvStudents.ItemsSource as ObservableCollection<CheckableStudent>;

            if (students != null)
            {
                if (students.Any(s => s.IsChecked))
                {
                    // For example, 3 ticked students with 2 free places shows the limit message.
                    if (students.Count(s => s.IsChecked) > MaxSelectedCount)
                        MsgWindow.Show(this, Common.NetExam.MessageText.LessonSelectStudentMaxCountLimit_Crane);
                    else
                        DialogResult = true;
                }
                else
                    MsgWindow.Show(this, Common.NetExam.MessageText.LessonStudentDestribNoSelect_Crane);
            }
        }

        /// <summary>
        /// Returns the ticked students in name order, or null if the window closes without a true
        /// DialogResult. The Distribute check means an accepted dialog has at least one ticked
        /// student.
        /// </summary>
        public static List<Student> GetStudents(IEnumerable<Student> students)
        {
            StudentDistribution frm = new StudentDistribution { Owner = App.Current.MainWindow, ShowInTaskbar = false };

            ObservableCollection<CheckableStudent> _students = new ObservableCollection<CheckableStudent>();
            students.OrderBy(s => s.Name).ToList().ForEach(e =>
            {
                CheckableStudent c = new CheckableStudent { Student = e, IsChecked = false };
                _students.Add(c);
            });
            frm.lvStudents.ItemsSource = _students;

            if (frm.ShowDialog() == true && frm.lvStudents.ItemsSource != null)
            {

                // OfType drops wrappers whose Student is null.
                return (frm.lvStudents.ItemsSource as ObservableCollection<CheckableStudent>).Where(s => s.IsChecked).Select(s => s.Student).OfType<Student>().ToList();
            }
            return null;
        }

        /// <summary>
        /// Holds each row's tick state in plain properties that raise no change notifications.
        /// </summary>
        private class CheckableStudent
        {
            public Student Student { get; set; }
            public bool IsChecked { get; set; }
        }

        private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            SelectItems(true);
        }

        private void BtnUnselecAll_Click(object sender, RoutedEventArgs e)
        {
            SelectItems(false);
        }

        private void SelectItems(bool value)
        {
            // The wrappers do not notify the list of changes, so after the flags are set
            // Items.Refresh makes each row read IsChecked again.
            lvStudents.BeginInit();

            if (lvStudents.ItemsSource is ObservableCollection<CheckableStudent> students)
            {
                students.ForEach(i => i.IsChecked = value);
            }

            lvStudents.EndInit();
            lvStudents.Items.Refresh();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Lets the window be dragged by pressing the left button anywhere on it.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
