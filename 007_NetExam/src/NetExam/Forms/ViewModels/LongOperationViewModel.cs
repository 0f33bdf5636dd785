/*
 * Holds the state of a progress display for a long operation: a message, a fraction done, an
 * indeterminate flag and whether the display is visible yet. The setters of Text, Percentage and
 * IsIndeterminate go through the dispatcher captured at construction, so worker threads can update
 * them. Setting ShowAfter hides the display and arms a one-shot timer whose callback shows it
 * again on the dispatcher thread. Close raises CloseRequest for the owning view.
 */
using System;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using Dorleria.Toolkit;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.MVVM;
using Dorleria.Toolkit.WPF.Extensions;

namespace NetExam.Forms.ViewModels
{
    internal class LongOperationViewModel : ContextViewModelBase<AppContextViewModel>
    {
        private String _text;

        private Double _percentage;
        /// <summary>
        /// Holds the explicit indeterminate setting. When it is null, IsIndeterminate falls back to
        /// _forceIndeterminated, which PercentageChanged derives.
        /// </summary>
        private Boolean? _isIndeterminated;
        private Boolean _forceIndeterminated;
        private TimeSpan? _showAfter;

        private Boolean _isVisible = true;
        private readonly Timer _timer;
        private readonly IDispatcher _dispatcher;
        private Thread _thread;

        public LongOperationViewModel()
        {
            // Captures the dispatcher of the creating thread; later updates are marshalled to that
            // thread.
            _dispatcher = DispatcherExtensions.Wrap(Dispatcher.CurrentDispatcher);

            // Created with only a callback, the timer starts disabled. Its callback runs on a
            // thread-pool thread, hence the hop through the dispatcher.
            _timer = new Timer(o =>
                                   {
                                       _dispatcher.InvokeOnCorrectThread(() =>
                                                                             {
                                                                                 IsVisible = true;
                                                                             });
                                   });
        }

        public TimeSpan ShowAfter
        {
            get { return _showAfter ?? TimeSpan.Zero; }
            set
            {
                UpdateProperty(() => ShowAfter, ref _showAfter, value, UpdateTimer);
            }
        }

        public Boolean IsVisible
        {
            get { return _isVisible; }
            private set
            {
                UpdateProperty(() => IsVisible, ref _isVisible, value);
            }
        }

        public String Text
        {
            get { return _text; }
            set
            {
                _dispatcher.InvokeOnCorrectThread(() =>
                                                      {
                                                          UpdateProperty(() => Text, ref _text, value);
                                                      });
            }
        }

        public Double Percentage
        {
            get { return _percentage; }
            set
            {
                _dispatcher.InvokeOnCorrectThread(() =>
                {
                    UpdateProperty(() => Percentage, ref _percentage, CoerceValue(value), PercentageChanged);
                });
            }
        }

        public Boolean IsIndeterminate
        {
            // An explicit value wins; otherwise the forced flag decides.
            get { return _isIndeterminated ?? _forceIndeterminated; }
            set
            {
                _dispatcher.InvokeOnCorrectThread(() =>
                {
                    UpdateProperty(() => IsIndeterminate, ref _isIndeterminated, value);
                });
            }
        }

        public Thread Thread
        {
            get { return _thread; }
            set { UpdateProperty(() => Thread, ref _thread, value); }
        }

        public event EventHandler CloseRequest;

        public void Close()
        {
            CloseRequest.InvokeSafe(this);
        }

        private void UpdateTimer()
        {
            if (_showAfter != null)
            {
                IsVisible = false;
                // A period of -1 ms disables repetition, so the display is shown once, after the
                // delay.
                _timer.Change(_showAfter.Value, TimeSpan.FromMilliseconds(-1));
            }
            else
            {
                IsVisible = true;
            }
        }

        private void PercentageChanged()
        {
            // Recomputes the forced flag from the stored percentage and raises the change for
            // IsIndeterminate, whose getter reads that flag.
            _forceIndeterminated = Percentage > 1;
            _dispatcher.InvokeOnCorrectThread(() => OnPropertyChanged(() => IsIndeterminate));
        }

        /// <summary>
        /// Clamps into the range 0 to 1. For example, 1.5 and NaN become 1, -0.2 becomes 0 and 0.4
        /// is kept. Negative infinity also becomes 1, because the infinity test comes first.
        /// </summary>
        private static Double CoerceValue(Double value)
        {
            if (Double.IsInfinity(value) || Double.IsNaN(value) || value > 1)
                return 1;
            else if (value < 0)
                return 0;

            return value;
        }
    }
}
