/*
 * Modal window with a student's exam answers. The private constructor binds the view model,
 * subscribes to its property changes and fills the answer grid. The grid is filled again each time
 * SelectedExam changes. PrintDialogShow opens the window and does nothing when the student or the
 * exam is null.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Dorleria.NetExam.DB.Entities;

namespace Dorleria.NetExam.Forms
{
    /// <summary>
    /// Ответы курсанта на экзамене из архива экзаменатора
    /// </summary>
    public partial class PrintStudentFormInspectorMode : Window
    {
        private readonly PrintStudentFormInspectorModeViewModel _viewModel;

        private PrintStudentFormInspectorMode(PrintStudentFormInspectorModeViewModel viewModel)
        {
            InitializeComponent();
            DataContext = _viewModel = viewModel;
            _viewModel.PropertyChanged += ViewModelPropertyChanged;
            // Initial fill, since no property change has fired at this point.
            ShowAnswers();
        }

        public static void PrintDialogShow(Student student, Exam exam)
        {
            if (student == null || exam == null)
            {
                return;
            }

            new PrintStudentFormInspectorMode(new PrintStudentFormInspectorModeViewModel(student, exam))
            {
                ShowInTaskbar = false,
                Owner = Application.Current.MainWindow
            }.ShowDialog();
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PrintStudentFormInspectorModeViewModel.SelectedExam))
            {
                ShowAnswers();
            }
        }

        private void ShowAnswers()
        {
            var exam = _viewModel.SelectedExam;
            // Rows are the student's ExamStudents for the selected exam, ordered by TestingNum,
            // with non-bonus rows before bonus rows within a number because false sorts first.
            // With no exam selected, the grid is emptied.
            dgAnswers.ItemsSource = exam == null
                ? null
                : _viewModel.CurrentStudent.ExamStudents.Where(s => s.ExamId == exam.Id).OrderBy(s => s.TestingNum).ThenBy(s => s.IsBonus).ToList();
        }
    }
}
