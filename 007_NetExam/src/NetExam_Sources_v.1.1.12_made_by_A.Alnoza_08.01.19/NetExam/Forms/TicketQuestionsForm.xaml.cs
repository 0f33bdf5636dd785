/*
 * Modal dialog for choosing a test and, in question mode, a question from it to copy.
 * SelectQuestion opens the dialog in Question mode. On OK it returns the chosen question, the
 * content kind held by the SelectTicketViewModel data context, and the Id of the chosen test type.
 * BtnOk_Click checks the selections required by the current mode and keeps the dialog open until
 * they are made. Setting Mode to Test hides and disables the question picker and changes the
 * header.
 */
using Dorleria.Toolkit.Extensions;
using Dorleria.NetExam.Infrastructure.Entities;
using NetExam.Controls;
using NetExam.Forms.ViewModels;
using NetExamClient.NetExamSrvClient;
using NetExamService;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dorleria.NetExam.Shared;
using Dorleria.Toolkit.WPF.Forms;
using Dorleria.Toolkit.WPF.Localization;

namespace NetExam.Forms
{
    /// <summary>
    /// Логика взаимодействия для SelectTicketForm.xaml
    /// </summary>
    public partial class TicketQuestionsForm : Window
    {
        private TicketQuestionsForm()
        {
            InitializeComponent();
        }

        private TicketQuestionsFormMode _mode;
        /// <summary>
        /// The setter touches named controls, so it only works after InitializeComponent. The
        /// object initializer in SelectQuestion runs after the constructor.
        /// </summary>
        private TicketQuestionsFormMode Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                if (_mode == TicketQuestionsFormMode.Test)
                {
                    rowQuestions.Height = new GridLength(0);
                    cbQuestions.IsEnabled = false;
                    Txt_Header.Text = LocalizationService.Instance.GetValueOrDefault("TicketQuestionsForm.CopyTest", "Копирование теста");
                }
                else
                    Txt_Header.Text = LocalizationService.Instance.GetValueOrDefault("TicketQuestionsForm.CopyQuestion", "Копирование вопроса");
            }
        }
        public static (Question Question, ContentCategories ContentKind, Guid? TestTypeId)? SelectQuestion()
        {
            TicketQuestionsForm frm = new TicketQuestionsForm
            {
                Mode = TicketQuestionsFormMode.Question,
                Owner = App.Current.MainWindow
            };
            // Returns true only when BtnOk_Click sets DialogResult after validation passes.
            if (frm.ShowDialog() == true)
            {
                // This is null when the data context is not a SelectTicketViewModel or no kind is
                // selected, and the next check then throws.
                ContentCategories? ContentKind = (frm.DataContext as SelectTicketViewModel)?.SelectedContentKind;
                Question q = frm.cbQuestions.SelectedItem as Question;
                if (ContentKind == null)
                    throw new System.ArgumentException(@"Попытка скопировать вопрос без выбранного вида тестирования");

                // The test type Id is null when the selected item is missing or is not a TestType.
                return (q, ContentKind.GetValueOrDefault(), (frm.TestTypeComboBox.SelectedItem as Dorleria.NetExam.Infrastructure.Entities.TestType)?.Id);
            }
            // Returned when the user cancels or closes the window.
            return null;
        }



        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            string msg = string.Empty;
            // Question mode checks the test first, then the question, so only one message is shown
            // at a time.
            switch (Mode)
            {
                case TicketQuestionsFormMode.Test:
                    if (cbTickets.SelectedItem == null)
                        msg = LocalizationService.Instance.GetValueOrDefault("TicketQuestionsForm.ChooseTestFirst", "Выберите тест.");
                    break;
                case TicketQuestionsFormMode.Question:
                    if (cbTickets.SelectedItem == null)
                        msg = LocalizationService.Instance.GetValueOrDefault("TicketQuestionsForm.ChooseTestFirst", "Выберите тест.");
                    else if (cbQuestions.SelectedItem == null)
                        msg = LocalizationService.Instance.GetValueOrDefault("TicketQuestionsForm.ChooseQuestionFirst", "Выберите вопрос.");
                    break;
                default:
                    break;
            }
            if (!string.IsNullOrEmpty(msg))
            {
                MsgWindow.Show(this, msg);
                return;
            }
            // Setting DialogResult on a dialog opened with ShowDialog closes it.
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing the left button anywhere in the window lets the user drag it.
            DragMove();
        }
    }
}
