/*
 * Shows a modal list of students, each with a check box, and returns the checked ones for
 * distribution into lessons. The static GetStudents wraps each student in an ExpandoObject holding
 * the Student and an IsChecked flag, and binds that list to lvStudents. The select buttons and the
 * confirm handler all work on that same bound list. The confirm handler closes the dialog only
 * when at least one student is checked and no more than MaxSelectedCount are checked.
 */
using Common.NetExam;
using NetExam.Controls.Lessons;
using NetExam.DataAccess.DB.Entities;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace NetExam.Forms
{
    /// <summary>
    /// Диалог выбора абитуриентов для распределения
    /// </summary>
    public partial class StudentDistribution : Window
    {
        public StudentDistribution()
        {
            InitializeComponent();
            // Format puts the label before the number, e.g. "label: 3". The count is read only
            // once here, so later changes to the lessons do not update this text.
            tbLessonsCount.Text = string.Format("{1}: {0}", MaxSelectedCount, Common.Language.Instance.Get("StudentDistribution.CountFree", "Количество свободных мест"));
            txDistibution.Text = Common.Language.Instance.Get("StudentDistribution.Distibution", "Распределение кандидатов");
            BtnUnselecAll.Content = Common.Language.Instance.Get("StudentDistribution.UnselecAll", "Снять выделение");
            BtnSelectAll.Content = Common.Language.Instance.Get("StudentDistribution.SelectAll", "Выделить всех");
            BtnOk.Content = Common.Language.Instance.Get("StudentDistribution.Ok", "Отмена");
            BtnCancel.Content = Common.Language.Instance.Get("StudentDistribution.Cancel", "Распределить");
        }
        /// <summary>
        /// Максимум занятий с учетом , того что можно распределять только в свободные
        /// </summary>
        public int MaxSelectedCount => LessonControl.Current.Lessons.Where(l => l.IsEnabled && l.IsConnected).Count();

        /// <summary>
        /// Does the confirm work: it closes the dialog only by setting DialogResult to true. Every
        /// failed check leaves the dialog open.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing if ItemsSource is not the List<dynamic> built by GetStudents.
            var _students = lvStudents.ItemsSource as List<dynamic>;
            if (_students != null)
            {
                if (_students.Any(s => s.IsChecked == true))
                {
                    // With 5 checked and 3 free lessons, this shows the limit message and the
                    // dialog stays open.
                    if (_students.Count(s => s.IsChecked == true) > MaxSelectedCount)
                    {
                        MsgWindow.Show(this, MessageText.LessonSelectStudentMaxCountLimit, "", MsgWindowType.Informaton);
                        return;
                    }

                    DialogResult = true;
                }
                else
                {
                    MsgWindow.Show(this, MessageText.LessonStudentDestribNoSelect, "", MsgWindowType.Informaton);
                }
            }
        }
        /// <summary>
        /// Returns null when the dialog is dismissed any other way, so callers must tell null apart
        /// from a list.
        /// </summary>
        public static List<Student> GetStudents(IEnumerable<Student> students)
        {
            var dialog = new StudentDistribution { Owner = Application.Current.MainWindow, ShowInTaskbar = false };
            var _students = new List<dynamic>();
            // Sorts by lastName so the list shows in surname order. Every wrapper starts
            // unchecked.
            students.OrderBy(s=>s.lastName).ToList().ForEach(e => {
                dynamic t = new ExpandoObject();
                t.Student = e;
                t.IsChecked = false;
                _students.Add(t);
            });
            dialog.lvStudents.ItemsSource =_students;

            if (dialog.ShowDialog() == true)
            {
                // Unwraps the checked wrappers. OfType keeps only real Student values from the
                // dynamic results.
                return (((dialog.lvStudents.ItemsSource as List<dynamic>).Where(s => s.IsChecked == true).Select(s => s.Student)).OfType<Student>()).ToList();
            }
            return null;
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
            // Sets the same flag on every wrapper between BeginInit and EndInit.
            lvStudents.BeginInit();
            (lvStudents.ItemsSource as List<dynamic>).ForEach(i => i.IsChecked = value);
            lvStudents.EndInit();
        }

        /// <summary>
        /// Closes without setting DialogResult, so ShowDialog returns false and GetStudents returns
        /// null.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is valid only while the left button is down, which this handler guarantees.
            this.DragMove();
        }
    }
}
