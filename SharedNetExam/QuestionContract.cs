using System;
using System.Collections.ObjectModel;

namespace SharedNetExam.WCF
{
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
}
