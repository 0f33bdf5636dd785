// Stand-in for what Catel.MVVM 4 reaches through WPF (not here): the WPF program's UI thread and keyboard as it hands them
// to the non-WPF DispatcherHelper and Keyboard; none is handed under the tests.
using System;
using System.Threading;

namespace Catel.Windows
{
    public static class UIHost
    {
        /// <summary>The UI thread's context: the dispatcher's calls run there (on the caller's thread while it is not set).</summary>
        public static SynchronizationContext Context { get; set; }

        /// <summary>WPF's Keyboard.Modifiers as flags (no key held while it is not set).</summary>
        public static Func<int> Modifiers { get; set; }
    }
}
