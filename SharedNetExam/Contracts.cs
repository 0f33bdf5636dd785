// Own code (missing in the first commit): the exam service's data contracts (a ticket of questions with their
// answers), as the services fill and read them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SharedNetExam.WCF
{
    public class TicketContract
    {
        public Guid ID { get; set; }

        /// <summary>Questions per block of the ticket.</summary>
        public int BlockLength { get; set; }

        public IList<QuestionContract> Questions { get; set; } = new List<QuestionContract>();
    }

    public class QuestionContract
    {
        public Guid ID { get; set; }
        public int Num { get; set; }
        public string QuestionText { get; set; }
        public string Comments { get; set; }
        public int ThemeNum { get; set; }
        public int TicketNum { get; set; }
        public int QuestionNum { get; set; }
        public Guid ImageId { get; set; }
        public bool IsAnswerCorrect { get; set; }
        public ObservableCollection<AnswerContract> Answers { get; set; } = new ObservableCollection<AnswerContract>();
    }

    public class AnswerContract
    {
        public Guid QuestionID { get; set; }
        public int Num { get; set; }
        public string AnswerText { get; set; }
        public bool IsCorrect { get; set; }
        public bool IsUserSelected { get; set; }
    }
}

namespace SharedNetExam
{
    /// <summary>The kinds of test the instructor picks (the names TestTypeService offers).</summary>
    public enum ETestTypes { ThemeBloks, CustomTest, Ticket, FirstLessone }
}

namespace SharedNetExam.Legacy
{
    /// <summary>How a test is run (TestSettingsBase.TestProcedure); its values are set by the exam side.</summary>
    public enum ETestProcedures { }
}
