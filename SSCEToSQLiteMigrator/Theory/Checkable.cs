/*
 * Wraps an item with a check state that raises PropertyChanged, so a bound check box sees each
 * change.
 */
using System.ComponentModel;

namespace NetExam.Controls
{
    /// <summary>
    /// An item with a check box.
    /// </summary>
    public class Checkable<T> : INotifyPropertyChanged
    {
        private bool _isChecked;

        public Checkable(T item)
        {
            Item = item;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public T Item { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Setting the same value returns early and fires no event, so only a real change
                // raises PropertyChanged for IsChecked.
                if (_isChecked == value) return;
                _isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }
    }
}
