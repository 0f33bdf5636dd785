/*
 * Opens a modal window that previews one question bound to a QuestionViewModel. It is shown
 * through the static PreviewQuestionShow, and its Close button ends the dialog.
 */
using Dorleria.NetExam.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace Dorleria.NetExam.Forms
{
    /// <summary>
    /// Interaction logic for PreviewQuestion.xaml
    /// </summary>
    public partial class PreviewQuestion : Window
    {
        private PreviewQuestion()
        {
            InitializeComponent();
            // Same key-with-default pattern, through Common.Language.
            txViewQuestion.Text = Common.Language.Instance.Get("PreviewQuestion.ViewQuestion", "Просмотр вопроса");
        }

        public static void PreviewQuestionShow(QuestionViewModel question)
        {
            var form = new PreviewQuestion()
            {
                Owner = App.Current.MainWindow,
                DataContext = question
            };
            form.ShowDialog();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window opened by ShowDialog, and the caller ignores
            // the value.
            DialogResult = true;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
