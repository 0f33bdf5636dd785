// Stand-in for Catel.MVVM 4 (not served), without WPF: UICompletedEventArgs.
using System;

namespace Catel.Services
{
    public class UICompletedEventArgs : EventArgs
    {
        public UICompletedEventArgs(object dataContext, bool? result)
        {
            DataContext = dataContext; Result = result;
        }

        public object DataContext { get; }
        public bool? Result { get; }
    }
}
