/*
 * Dialog state for waiting on a task. The window turns visible only after ShowAfter elapses, and
 * DialogResult becomes true when the task completes normally and false when it faults or is
 * cancelled. Continuations run on the scheduler captured at construction. Dispose cancels the
 * token that the pending continuations use.
 */
namespace Dorleria.NetExam.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Threading.Tasks;

    public class DBUpdateSplashViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// FromCurrentSynchronizationContext throws when the creating thread has no synchronization
        /// context, so the instance must be created on the UI thread.
        /// </summary>
        private readonly TaskScheduler _uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private TimeSpan _showAfter;
        private bool _isVisible;
        private bool? _dialogResult;

        public DBUpdateSplashViewModel(Task longRunningTask)
        {
            // Runs on the captured scheduler, so DialogResult and its change notification are
            // raised there.
            longRunningTask.ContinueWith(t => DialogResult = t.Status == TaskStatus.RanToCompletion, _cancellation.Token, TaskContinuationOptions.None, _uiScheduler);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public TimeSpan ShowAfter
        {
            get => _showAfter;
            set
            {
                _showAfter = value;
                // Each set starts a separate delay. For ShowAfter of two seconds and a task that
                // ends after one, DialogResult is set first, and IsVisible still becomes true at
                // two seconds unless Dispose ran.
                Task.Delay(value, _cancellation.Token).ContinueWith(_ => IsVisible = true, _cancellation.Token, TaskContinuationOptions.OnlyOnRanToCompletion, _uiScheduler);
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            private set { _isVisible = value; OnPropertyChanged(nameof(IsVisible)); }
        }

        public bool? DialogResult
        {
            get => _dialogResult;
            private set { _dialogResult = value; OnPropertyChanged(nameof(DialogResult)); }
        }

        public void Dispose() => _cancellation.Cancel();

        private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
