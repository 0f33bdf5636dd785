// Stand-in for Catel.MVVM 4 (not served): Catel.Windows.Threading.DispatcherHelper.
using System.Windows;
using System.Windows.Threading;

namespace Catel.Windows.Threading
{
    public static class DispatcherHelper
    {
        /// <summary>The dispatcher of the application's UI thread (the current thread's when there is no application).</summary>
        public static Dispatcher CurrentDispatcher => Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
    }
}
