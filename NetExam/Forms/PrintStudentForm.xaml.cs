/*
 * Student report window. PrintDialogShow builds the view model through Catel's type factory from
 * the student and the student list. It shows the window modally over the main window and returns
 * true in every case.
 */
using System.Collections.Generic;
using System.Windows;
using Catel.IoC;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.ViewModels;

namespace Dorleria.NetExam.Forms
{
    /// <summary>
    /// Отчет по результатам кандидата
    /// </summary>
    public partial class PrintStudentForm : Window
    {
        public PrintStudentForm()
        {
            InitializeComponent();
        }

        public static bool PrintDialogShow(Student student, List<Student> students)
        {
            // The factory fills in constructor dependencies beyond the two arguments given here.
            var viewModel = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<PrintStudentFormViewModel>(student, students);
            new PrintStudentForm
            {
                DataContext = viewModel,
                Owner = Application.Current.MainWindow,
                ShowInTaskbar = false
            }.ShowDialog();
            return true;
        }
    }
}
