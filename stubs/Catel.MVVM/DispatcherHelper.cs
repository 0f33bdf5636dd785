// Stand-in for Catel.MVVM 4 (not served), without WPF: DispatcherHelper for the non-WPF view models (internal, so that the WPF programs keep the WPF one).
namespace Catel.Windows.Threading
{
    internal static class DispatcherHelper
    {
        public static Dispatcher CurrentDispatcher { get; } = new Dispatcher();
    }
}
