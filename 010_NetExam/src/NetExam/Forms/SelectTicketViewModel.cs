/*
 * A view model for choosing a test and a question, built as a chain of properties where each
 * setter fills the next level. Setting ContentCategories selects the first category, which loads
 * that category's tests. Loading the tests selects the first test, which loads its questions, and
 * those select the first question. So building the object in the constructor runs the whole chain
 * against the database. Each setter raises PropertyChanged so bound controls refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Common;

using NetExam.DataAccess.DB.Entities;
using NetExam.DB;

using SharedNetExam;

namespace NetExam.Forms
{
   public class SelectTicketViewModel : INotifyPropertyChanged
   {
      #region Фильтр вопросов

      private IEnumerable<Tuple<ContentCategories, String>> contentCategories;
      public IEnumerable<Tuple<ContentCategories, String>> ContentCategories
      {
         get => contentCategories;
         set
         {
            contentCategories = value;
            OnPropertyChanged(nameof(ContentCategories));

            // ElementAt(0) throws on an empty sequence, so the collection assigned here must have
            // at least one item.
            SelectedContentKind = value.ElementAt(0).Item1;
         }
      }
      
      private ContentCategories selectedContentKind;
      public ContentCategories SelectedContentKind
      {
         get => selectedContentKind;
         set
         {
            selectedContentKind = value;
            OnPropertyChanged(nameof(SelectedContentKind));

            // A true flag loads read-only tests from every test in Database.Entity. A false flag
            // loads the current user's tests that are not read-only. Both keep only tests that
            // have at least one question.
            var official = value.ToBoolean();
            if (official)
            {
               TicketList = Database.Entity.Tickets
                   .Where(t => t.isReadOnly == official && t.Questions.Any())
                   .ToList();
            }
            else
            {
               TicketList = Database.CurrentUser.Tickets
                 .Where(t => t.isReadOnly == official && t.Questions.Any()).ToList();
            }
         }
      }

      #endregion
      #region Вопросы

      private List<Ticket> ticketList;
      public List<Ticket> TicketList
      {
         get => ticketList;
         set
         {
            ticketList = value;
            OnPropertyChanged(nameof(TicketList));

            // A null or empty list sets SelectedTicket to null, and that in turn sets an empty
            // question list.
            if (TicketList != null && TicketList.Count > 0)
            {
               SelectedTicket = TicketList[0];
            }
            else
            {
               SelectedTicket = null;
            }
         }
      }
      
      private Ticket selectedTicket;
      public Ticket SelectedTicket
      {
         get => selectedTicket;
         set
         {
            selectedTicket = value;
            OnPropertyChanged(nameof(SelectedTicket));

            // QuestionList is never set to null here: a test with no questions gives a new empty
            // list.
            if (value != null && value.Questions != null && value.Questions.Count > 0)
            {
               QuestionList = value.Questions.ToList();
            }
            else
            {
               QuestionList = new List<Question>();
            }
         }
      }

      private List<Question> questionList;
      public List<Question> QuestionList
      {
         get => questionList;
         set
         {
            questionList = value;
            OnPropertyChanged(nameof(QuestionList));

            // A non-empty list selects its first question.
            if (value != null && value.Count > 0)
            {
               SelectedQuestion = value[0];
            }
         }
      }

      private Question selectedQuestion;
      public Question SelectedQuestion
      {
         get => selectedQuestion;
         set
         {
            selectedQuestion = value;
            OnPropertyChanged(nameof(SelectedQuestion));
         }
      }

      #endregion

      #region Constructor

      public SelectTicketViewModel()
      {
         // The labels are matched to enum values by position, in declaration order. The first
         // value gets the first label and the second value gets the second, so the enum can hold
         // at most two values.
         var testKindsStrings = new[] { Language.Instance.Get("TicketQuestionsForm.OfficialTests", "Базовые тесты"), Language.Instance.Get("TicketQuestionsForm.LectorsTests", "Мои тесты")};

         ContentCategories = Enum
            .GetValues(typeof(ContentCategories))
            .OfType<ContentCategories>()
            .Select((enm, index) => new Tuple<ContentCategories, String>(enm, testKindsStrings[index]))
            .ToList();
      }

      #endregion

      #region PropertyChanged

      public event PropertyChangedEventHandler PropertyChanged;
      protected virtual void OnPropertyChanged(String property)
      {
         // The null-conditional call does nothing when no handler is attached.
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
      }

      #endregion
   }
}
