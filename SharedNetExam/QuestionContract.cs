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
        public bool IsAnswered { get => m_isAnswered; set => Set(ref m_isAnswered, value, nameof(IsAnswered)); }
        public bool IsViewNow { get => m_isViewNow; set => Set(ref m_isViewNow, value, nameof(IsViewNow)); }
        public ObservableCollection<AnswerContract> Answers { get; set; } = new ObservableCollection<AnswerContract>();

        private void Set(ref bool field, bool value, string name)
        {
            if (field == value) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
