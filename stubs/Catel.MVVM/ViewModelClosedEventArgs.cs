// Stand-in for Catel.MVVM 4 (not served), without WPF: ViewModelClosedEventArgs.
using System;

namespace Catel.MVVM
{
    public class ViewModelClosedEventArgs : EventArgs
    {
        public ViewModelClosedEventArgs(IViewModel viewModel, bool? result)
        {
            ViewModel = viewModel; Result = result;
        }

        public IViewModel ViewModel { get; }
        public bool? Result { get; }
    }
}
