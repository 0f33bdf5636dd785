/*
 * Shows a modal dialog for picking which students to distribute, and returns the picked ones.
 * GetStudents builds the window. The window wraps each given student, optionally filtered by
 * ticket category, in an ExpandoObject holding Student and an IsChecked flag, and binds that list
 * to lvStudents. The select and unselect buttons set every flag at once. The confirming handler
 * requires at least one and at most MaxSelectedCount ticked students before it sets DialogResult.
 * After that, GetStudents reads the ticked entries back out of the same list.
 */
using Catel.IoC;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Controls.Tests;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.WPF.Localization;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Dorleria.NetExam.Forms
{
    public partial class StudentDistribution
    {
        /// <summary>
        /// Resolved from the Catel service locator in the constructor and used only to map each
        /// student to a ticket category GUID for filtering.
        /// </summary>
        private readonly ITicketCategoryService _ticketCategoryService;

        public StudentDistribution(IEnumerable<Student> students,
            Guid tiketCategoryId)
        {
            _ticketCategoryService = ServiceLocator.Default.ResolveType<ITicketCategoryService>();
            InitializeComponent();
            // Shows the current free-place count; BtnCancel_Click refreshes it again when the user
            // confirms.
            UpdateMaxSelectedCountLabel();
            txDistibution.Text = LocalizationService.Instance.GetValueOrDefault("StudentDistribution.Distibution", "Распределение курсантов");
            BtnUnselecAll.Content = LocalizationService.Instance.GetValueOrDefault("StudentDistribution.UnselecAll", "Снять выделение");
            BtnSelectAll.Content = LocalizationService.Instance.GetValueOrDefault("StudentDistribution.SelectAll", "Выделить всех");
            BtnOk.Content = LocalizationService.Instance.GetValueOrDefault("StudentDistribution.Ok", "Отмена");
            BtnCancel.Content = LocalizationService.Instance.GetValueOrDefault("StudentDistribution.Cancel", "Распределить");

            // Built as a List<object> of ExpandoObjects; since dynamic is object at runtime, the
            // later "is List<dynamic>" and "as List<dynamic>" casts match this same list.
            var _students = new List<object>();
            students
                .Where(s => tiketCategoryId == Guid.Empty || _ticketCategoryService.GetTicketCategoryGuidByStudentCategory(s) == tiketCategoryId)
                .OrderBy(s => s.Name)
                .ToList()
                .ForEach((Student e) =>
                {
                    dynamic item = new ExpandoObject();
                    item.Student = e;
                    item.IsChecked = false;
                    _students.Add(item);
                });
            lvStudents.ItemsSource = _students;
        }

        private void UpdateMaxSelectedCountLabel()
        {
            tbLessonsCount.Text = string.Format("{1}: {0}",
                MaxSelectedCount,
                LocalizationService.Instance.GetValueOrDefault("StudentDistribution.CountFree", "Количество свободных мест"));
        }

        /// <summary>
        /// Recomputed on every read as the number of test objects that are both enabled and
        /// connected; for example, 12 objects with 9 enabled, of which 7 are connected, gives 7.
        /// </summary>
        public int MaxSelectedCount => TestControl.Current.TestObjects.Count(l => l.IsEnabled && l.IsConnected);

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Refreshes the label first so the count the user sees matches the limit checked
            // below.
            UpdateMaxSelectedCountLabel();

            if (!(lvStudents.ItemsSource is List<dynamic> items)) { return; }

            if (!items.Any(s => s.IsChecked))
            {
                MsgWindow.Show(this,
                    MessageText.LessonStudentDestribNoSelect, "",
                    MsgWindowType.Ok);
                return;
            }

            // Example: with 7 free places, ticking 8 students shows the limit message and keeps
            // the dialog open, while ticking 7 passes.
            if (items.Count(s => s.IsChecked) > MaxSelectedCount)
            {
                MsgWindow.Show(this,
                    MessageText.LessonSelectStudentMaxCountLimit, "",
                    MsgWindowType.Ok);
                return;
            }
            // Setting DialogResult closes the modal window and makes ShowDialog in GetStudents
            // return true.
            DialogResult = true;
        }

        public static List<Student> GetStudents(IEnumerable<Student> students,
            Guid tiketCategoryId)
        {
            StudentDistribution _studentDistribution = new StudentDistribution(students, tiketCategoryId)
            {
                Owner = Application.Current.MainWindow,
                ShowInTaskbar = false
            };

            // Returns null, not an empty list, when the dialog closes without confirmation, so
            // callers must check for null.
            if(_studentDistribution.ShowDialog() == true)
            {
                // OfType drops any entry whose Student value is not a Student.
                return (_studentDistribution.lvStudents.ItemsSource as List<dynamic>).Where(s => s.IsChecked == true).Select(s => s.Student).OfType<Student>().ToList();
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
            // Wraps the bulk change of every IsChecked flag between BeginInit and EndInit on the
            // list view.
            lvStudents.BeginInit();
            (lvStudents.ItemsSource as List<dynamic>).ForEach(i => i.IsChecked = value);
            lvStudents.EndInit();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)

        {
            // Closes without setting DialogResult to true, so GetStudents returns null.
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
