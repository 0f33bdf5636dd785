// Stand-in for Catel.MVVM 4 (not served), without WPF: DispatcherHelper, whose dispatcher runs the calls in order, one at a time.
namespace Catel.Windows.Threading
{
    public static class DispatcherHelper
    {
        public static Dispatcher CurrentDispatcher { get; } = new Dispatcher();
    }
}
