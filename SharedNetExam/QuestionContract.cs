/*
 * Holds a question as sent to a client PC, with its answers and three flags that raise
 * PropertyChanged for bound views; its other properties are plain auto-properties with no
 * notification.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SharedNetExam.WCF
{
    public class QuestionContract : INotifyPropertyChanged
    {
        private bool _isAnswered, _isAnswerCorrect, _isViewNow;

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid ID { get; set; }
        public int Num { get; set; }
        public string QuestionText { get; set; }
        public string Comments { get; set; }
        public int ThemeNum { get; set; }
        public int TicketNum { get; set; }
        public int QuestionNum { get; set; }
        public Guid ImageId { get; set; }
        public byte[] Image { get; set; }
        public byte[] BigImage { get; set; }
        /// <summary>
        /// Answers starts as an empty ObservableCollection, so items added or removed later notify
        /// a bound list.
        /// </summary>
        public ObservableCollection<AnswerContract> Answers { get; set; } = new ObservableCollection<AnswerContract>();

        public bool IsAnswered { get => _isAnswered; set => Set(ref _isAnswered, value); }
        public bool IsAnswerCorrect { get => _isAnswerCorrect; set => Set(ref _isAnswerCorrect, value); }
        public bool IsViewNow { get => _isViewNow; set => Set(ref _isViewNow, value); }

        /// <summary>
        /// CallerMemberName fills name with the calling property's name, so IsAnswered's setter
        /// raises the change for "IsAnswered", and an equal value returns before any event.
        /// </summary>
        private void Set(ref bool field, bool value, [CallerMemberName] string name = null)
        {
            if (field == value) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
