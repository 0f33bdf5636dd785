/*
 * Shows one question in a modal window owned by the main window, with the question as data context
 * for the XAML bindings; the window can be dragged anywhere, and closing it sets a true dialog
 * result.
 */
using Dorleria.Toolkit.WPF.Localization;
using NetExamClient.Helper;
using NetExamClient.NetExamSrvClient;
using System.Windows;
using System.Windows.Input;
using Dorleria.NetExam.Shared;


namespace NetExam.Forms
{
    /// <summary>
    /// Логика взаимодействия для PreviewQuestion.xaml
    /// </summary>
    public partial class PreviewQuestion : Window
    {
        /// <summary>
        /// Private, so windows are created only through PreviewQuestionShow.
        /// </summary>
        private PreviewQuestion()
        {
            InitializeComponent();
            txViewQuestion.Text = LocalizationService.Instance.GetValueOrDefault("PreviewQuestion.ViewQuestion", "Просмотр вопроса");
        }



        public static void PreviewQuestionShow(QuestionContract question)
        {
            var frm = new PreviewQuestion {Owner = App.Current.MainWindow};
            frm.DataContext = question;
            frm.ShowDialog();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Assigning DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is held, which this handler guarantees.
            DragMove();
        }
    }
}
