// Stand-in for Catel.MVVM 4 (not served): Catel.Windows.Threading.DispatcherExtensions.
using System;
using System.Windows.Threading;

namespace Catel.Windows.Threading
{
    public static class DispatcherExtensions
    {
        public static DispatcherOperation BeginInvoke(this Dispatcher dispatcher, Action action)
            => dispatcher.BeginInvoke(action, DispatcherPriority.Normal);
    }
}
