/*
 * Shows an archive of exams that have students, newest first, and the students of the selected
 * exam, and can print an exam or one student's form. Every filter change goes through Filter.
 * Filter rebuilds the exam list from the services, then calls the selection handler so the student
 * list matches the new selection. The search box filters both lists by student name,
 * case-insensitively through ToUpper. The check box narrows the exams to those of the current
 * instructor.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Catel.IoC;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Controls.Tests;
using Dorleria.NetExam.Forms;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.WPF.Extensions;
using Dorleria.Toolkit.WPF.Localization;

#endregion

namespace Dorleria.NetExam.Controls.Inspector
{
    /// <summary>
    ///     Логика взаимодействия для ArchivePage.xaml
    /// </summary>
    public partial class ArchivePage : Page
    {
        private readonly IExamService _examService = ServiceLocator.Default.ResolveType<IExamService>();

        private readonly IExamStudentService _examStudentService = ServiceLocator.Default.ResolveType<IExamStudentService>();
        private readonly IInstructorService _instructorService = ServiceLocator.Default.ResolveType<IInstructorService>();

        public ArchivePage()
        {
            // These resources are added before InitializeComponent so that the XAML it loads can
            // find the two label keys. Each key falls back to its Russian default when the
            // localization service has no value.
            Resources.Add("ArchivePage.ExamDateTime", LocalizationService.Instance.GetValueOrDefault("ArchivePage.ExamDateTime", "Дата и время экзамена:"));
            Resources.Add("ArchivePage.InspectorFio", LocalizationService.Instance.GetValueOrDefault("ArchivePage.InspectorFio", "ФИО экзаменатора:"));
            InitializeComponent();

            txFilterExam.Text = LocalizationService.Instance.GetValueOrDefault("ArchivePage.FilterExam", "Фильтр экзаменов");
            chbShowMyOnly.Content = LocalizationService.Instance.GetValueOrDefault("ArchivePage.ShowMyOnly", "Показывать только мои экзамены");
            BtnClearFilter.Content = LocalizationService.Instance.GetValueOrDefault("ArchivePage.ClearFilter", "Очистить фильтр");
            txFio.Text = LocalizationService.Instance.GetValueOrDefault("ArchivePage.Fio", "ФИО курсанта:");
            txAcceptExam.Text = LocalizationService.Instance.GetValueOrDefault("ArchivePage.AcceptExam", "Проведенные экзамены");
            txStudents.Text = LocalizationService.Instance.GetValueOrDefault("ArchivePage.Students", "Курсанты");
            BtnPrint.Content = LocalizationService.Instance.GetValueOrDefault("ArchivePage.Print", "Печать");
            // Fills the exam list once at construction, and InspectorPage calls ReloadData again
            // when the archive tab is opened.
            ReloadData();
            Currect = this;
        }

        private static ArchivePage Currect { get; set; }

        public LessonControlType CurrLessonControlType
        {
            get { return TestControl.Current.LessonControlType; }
        }

        private IEnumerable<DB.Entities.Exam> Exams
        {
            // Each read of this property queries the service again, and Filter reads it twice per
            // call.
            get { return _examService.GetNotEmptyExams().OrderByDescending(e => e.Dt); }
        }

        public void ReloadData()
        {
            Filter();
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            var exam = lbExam.SelectedItem as DB.Entities.Exam;
            if (exam != null)
            {
                // The student is optional, so with no student selected, null is passed along with
                // the exam.
                PrintForm.PrintDialogShow(exam, lbExamStudents.SelectedItem as DB.Entities.Student);
            }
            else
            {
                MsgWindow.Show(LocalizationService.Instance.GetValueOrDefault("ArchivePage.SelectExamForPrint", "Выберите экзамен для печати"));
            }
        }

        private void lbExam_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var exam = lbExam.SelectedItem as DB.Entities.Exam;

            if (exam != null)
            {
                // An exam can hold several records for one student, so the students are made
                // distinct before they are sorted by last name.
                var examStudent = _examStudentService.GetExamStudentsByExamId(exam.Id).Select(s => s.Student).Distinct().OrderBy(s => s.LastName).ToList();

                // This check uses IsNullOrEmpty while Filter uses IsNullOrWhiteSpace, so a search
                // of only spaces leaves the exam list whole but still filters the students.
                if (!string.IsNullOrEmpty(tbSearchName.Text))
                {
                    var filter = tbSearchName.Text.ToUpper();
                    examStudent = examStudent.Where(s => s.Name != null && s.Name.ToUpper().Contains(filter)).ToList();
                }

                lbExamStudents.ItemsSource = examStudent;
            }
            else
            {
                lbExamStudents.ItemsSource = null;
            }
        }

        private void tbSearchName_TextChanged(object sender, TextChangedEventArgs e)
        {
            Filter();
        }

        protected void Filter()
        {
            IEnumerable<DB.Entities.Exam> data = Exams.ToList();
            // IsChecked is a nullable bool, and comparing it with true treats the null state as
            // unchecked. The Where is lazy, so the current user is fetched for each exam when the
            // list box enumerates the result.
            if (chbShowMyOnly.IsChecked == true)
                data = data.Where(s => s.Instructor.Id == _instructorService.GetCurrentUser().Id);

            if (!string.IsNullOrWhiteSpace(tbSearchName.Text))
            {
                var search = tbSearchName.Text.ToUpper();
                // The ids come from all non-empty exams, not from the narrowed data. An exam is
                // kept if any linked student's name contains the search; for example, "iva"
                // becomes "IVA" and matches "Ivanov".
                var examIds = Exams.Select(e => e.Id);

                var examStudent = _examStudentService.GetExamStudentsByExamIds(examIds).ToList();
                data = data.Where(ex => examStudent.Any(s => ex.Id == s.ExamId && s.Student.Name != null && s.Student.Name.ToUpper().Contains(search)));
            }
            lbExam.ItemsSource = data;
            // The null arguments are not a problem because the handler reads only
            // lbExam.SelectedItem. The call brings the student list in line with the rebuilt exam
            // list.
            lbExam_SelectionChanged(null, null);
        }

        private void BtnClearFilter_Click(object sender, RoutedEventArgs e)
        {
            tbSearchName.Text = string.Empty;
            chbShowMyOnly.IsChecked = false;
            Filter();
        }

        private void chbShowMyOnly_Click(object sender, RoutedEventArgs e)
        {
            Filter();
        }

        private void lbExamStudents_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Looks for the nearest ListBoxItem among the ancestors of the clicked element, so a
            // double-click outside any item prints nothing.
            var item = (e.OriginalSource as UIElement).Return(x => x.Ancestors<ListBoxItem>().FirstOrDefault(), null);
            if (item != null && item.HasContent)
            {
                PrintStudentFormInspectorMode.PrintDialogShow(item.Content as DB.Entities.Student, lbExam.SelectedItem as DB.Entities.Exam);
            }
        }
    }
}
