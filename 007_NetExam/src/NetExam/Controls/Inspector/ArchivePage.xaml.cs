using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dorleria.IA_Testing;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.Toolkit.WPF.Localization;
using Microsoft.Practices.Unity;
using NetExam.Forms;
using Dorleria.NetExam.Shared;

using Exam = Dorleria.NetExam.Infrastructure.Entities.Exam;

namespace NetExam.Controls
{
    /// <summary>
    /// Interaction logic for ArchivePage.xaml
    /// </summary>
    public partial class ArchivePage : Page
    {
        private static ArchivePage thisPage;



        [Dependency]
        public IExamService ExamService { get; set; }

        public ArchivePage()
        {
            this.BuildUp();
            this.Resources.Add("ArchivePage.ExamDateTime", LocalizationService.Instance.GetValueOrDefault("ArchivePage.ExamDateTime", "Дата и время экзамена:"));
            this.Resources.Add("ArchivePage.InspectorFio", LocalizationService.Instance.GetValueOrDefault("ArchivePage.InspectorFio", "ФИО инспектора:"));
            InitializeComponent();
            txFilterExam.Text = LocalizationService.Instance.GetValueOrDefault("ArchivePage.FilterExam", "Фильтр экзаменов");
            chbShowMyOnly.Content = LocalizationService.Instance.GetValueOrDefault("ArchivePage.ShowMyOnly", "Показывать только мои экзамены");
            BtnClearFilter.Content = LocalizationService.Instance.GetValueOrDefault("ArchivePage.ClearFilter", "Очистить фильтр");
            txFio.Text = LocalizationService.Instance.GetValueOrDefault("ArchivePage.Fio", "ФИО кандидата:");
            txAcceptExam.Text = LocalizationService.Instance.GetValueOrDefault("ArchivePage.AcceptExam", "Проведенные экзамены");
            txStudents.Text = LocalizationService.Instance.GetValueOrDefault("ArchivePage.Student", "Кандидаты");
            
            BtnPrint.Content = LocalizationService.Instance.GetValueOrDefault("ArchivePage.Print", "Печать");
            
            ReloadData();
            thisPage = this;
        }

        private IEnumerable<Exam> Exams
        {
            get
            {
                return ExamService
                    .GetExams()
#if CLIENT
                    .Where(e => e.Instructor.UserType == (int)SyncUserType.Instructor && e.ExamStudents.Any())
#else
                    .Where(e => e.Instructor.UserType == (int)UserType.Инспектор && e.ExamStudents.Any())
#endif
                    .OrderByDescending(e => e.Dt);
            }
        }

        public static ArchivePage Currect
        {
            get
            {
                return thisPage;
            }
        }

        public void ReloadData()
        {
            filter();        
        }

        //Печать
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            var Exam = lbExam.SelectedItem as Exam;
            if (Exam != null)
            {
                var student = lbExamStudents.SelectedItem as Student;

                PrintForm.PrintDialogShow(Exam, student);
            }
            else
            {
                MsgWindow.Show(LocalizationService.Instance.GetValueOrDefault("ArchivePage.SelectExamForPrint", "Выберите экзамен для печати"), "", MsgWindowType.OK);
            }
        }


        private void lbExam_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var Exam = lbExam.SelectedItem as Exam;
            if (Exam != null)
            {
                if (string.IsNullOrEmpty(tbSearchName.Text))
                {
                    lbExamStudents.ItemsSource = Exam.ExamStudents.Select(s => s.Student).Distinct().OrderBy(s => s.Name);
                }
                else
                {
                    lbExamStudents.ItemsSource = Exam.ExamStudents
                        .Select(s => s.Student)
                        .Distinct()
                        .Where(s => s.Name != null && s.Name.ToUpper().Contains(tbSearchName.Text.ToUpper()))
                        .OrderBy(s => s.Name);
                }
            }
            else
            {
                lbExamStudents.ItemsSource = null;
            }
        }

        private void tbSearchName_TextChanged(object sender, TextChangedEventArgs e)
        {
            filter();
        }

        protected void filter()
        {
            var list = Exams;
            if (chbShowMyOnly.IsChecked == true)
            {
                list = list.Where(s => s.Instructor.Id == App.Current.CurrentUser.Id);
            }
            if (!string.IsNullOrWhiteSpace(tbSearchName.Text))
            {
                list = list.Where(ex => ex.ExamStudents.Any(s => s.Student.Name != null && s.Student.Name.ToUpper().Contains(tbSearchName.Text.ToUpper())))
                           .OrderBy(ex => ex.ExamStudents.FirstOrDefault().Student.Name);
            }

            lbExam.ItemsSource = list;
            lbExam_SelectionChanged(null, null);
        }

        private void BtnClearFilter_Click(object sender, RoutedEventArgs e)
        {
            tbSearchName.Text = String.Empty;
            chbShowMyOnly.IsChecked = false;
            filter();
        }

        private void chbShowMyOnly_Click(object sender, RoutedEventArgs e)
        {
            filter();
        }
    }
}
