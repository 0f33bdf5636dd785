/*
 * A modal dialog for picking a test, or a question inside a test, with the Mode property choosing
 * which one. SelectTicket and SelectQuestion each create the form, set its Mode, show it modally,
 * and return the chosen combo-box item, or null when the dialog is cancelled. Choosing a test
 * fills the question list, sorted by OriginalNum. Before OK closes the dialog, it checks that the
 * selections this mode needs have been made.
 */
using System;

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Common;

using NetExam.DataAccess.DB.Entities;
using NetExam.DB;

namespace NetExam.Forms
{
   /// <summary>
   /// Interaction logic for SelectTicketForm.xaml
   /// </summary>
   public partial class TicketQuestionsForm : Window
   {
      /// <summary>
      /// Выбор вопроса или теста. В зависимости от типа режима показывается та или иная панель.
      /// </summary>
      TicketQuestionsFormMode _mode;

      #region ctor

      private TicketQuestionsForm()
      {
         InitializeComponent();
      }

      #endregion
      
      /// <summary>
      /// The setter changes the layout at once, so it must run before ShowDialog. Tickets mode
      /// collapses the question row to zero height and disables its combo box. Questions mode
      /// leaves the row as it is laid out and only changes the header.
      /// </summary>
      protected TicketQuestionsFormMode Mode
      {
         get { return _mode; }
         set
         {
            _mode = value;
            if (_mode == TicketQuestionsFormMode.Tickets)
            {
               rowQuestions.Height = new GridLength(0);
               cbQuestions.IsEnabled = false;
               Txt_Header.Text = Common.Language.Instance.Get("TicketQuestionsForm.CopyTest", "Копирование теста");               
            }
            else
            {
               Txt_Header.Text = Common.Language.Instance.Get("TicketQuestionsForm.CopyQuestion", "Копирование вопроса");
            }
         }      
      }

      public static Question SelectQuestion()
      {
         var frm = new TicketQuestionsForm();
         frm.Mode = TicketQuestionsFormMode.Questions;
         if (frm.ShowDialog() == true)
         {
            // The cast with "as" returns null if the selected item is not a Question.
            return frm.cbQuestions.SelectedItem as Question;
         }
         return null;
      }

      

      private void cbTickets_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         // When the selection is cleared, the cast gives null and the question list keeps its
         // previous items.
         Ticket ticket = cbTickets.SelectedItem as Ticket;
         if (ticket != null)
            cbQuestions.ItemsSource = ticket.Questions.OrderBy(q => q.OriginalNum);
      }

      private void BtnOk_Click(object sender, RoutedEventArgs e)
      {
         String validationMsg = String.Empty;

         // Tickets mode needs only a test. Questions mode needs both, and the test is checked
         // first, so a missing test is reported before a missing question.
         switch (Mode)
         {
            case TicketQuestionsFormMode.Tickets:
               if (cbTickets.SelectedItem == null)
               {
                  validationMsg = Common.Language.Instance.Get("TicketQuestionsForm.ChooseTestFirst", "Выберите тест.");
               }
               break;
            case TicketQuestionsFormMode.Questions:
               if (cbTickets.SelectedItem == null)
               {
                  validationMsg = Common.Language.Instance.Get("TicketQuestionsForm.ChooseTestFirst", "Выберите тест.");
               }
               else if (cbQuestions.SelectedItem == null)
               {
                  validationMsg = Common.Language.Instance.Get("TicketQuestionsForm.ChooseQuestionFirst", "Выберите вопрос.");
               }
               break;
         }

         // An empty message means the input is valid. Setting DialogResult closes the window and
         // makes ShowDialog return true to the calling Select method.
         if (!String.IsNullOrEmpty(validationMsg))
         {
            MsgWindow.Show(this, validationMsg, "", MsgWindowType.Informaton);
            return;
         }
         else
            this.DialogResult = true;
      }

      private void BtnCancel_Click(object sender, RoutedEventArgs e)
      {
         // False makes ShowDialog return false, so the Select methods return null.
         this.DialogResult = false;
      }
      
      internal static Ticket SelectTicket()
      {
         var frm = new TicketQuestionsForm();
         frm.Mode = TicketQuestionsFormMode.Tickets;
         if (frm.ShowDialog() == true)
         {
            return frm.cbTickets.SelectedItem as Ticket;
         }
         return null;
      }

      private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         // The window can be dragged by pressing the left mouse button anywhere on it.
         this.DragMove();
      }

      private void cbTicketType_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {

      }
   }
}
