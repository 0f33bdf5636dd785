using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SharedNetExam.WCF
{
    public class QuestionContract : INotifyPropertyChanged
    {
        private bool m_isAnswered;
        private bool m_isViewNow;

        public event PropertyChangedEventHandler PropertyChanged;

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

        public bool IsAnswered
        {
            get { return m_isAnswered; }
            set { m_isAnswered = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAnswered))); }
        }

        public bool IsViewNow
        {
            get { return m_isViewNow; }
            set { m_isViewNow = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsViewNow))); }
        }
    }
}
