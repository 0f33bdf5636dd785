// Stand-in for the dispatcher Catel's DispatcherHelper hands out (WPF's, not run here): calls run on the UI thread the WPF
// program hands in (UIHost), else on the caller's thread, one at a time.
using System;
using System.Threading;

namespace Catel.Windows.Threading
{
    internal class Dispatcher
    {
        private readonly object _sync = new object();

        public void Invoke(Action action) => Invoke(() => { action(); return 0; });

        public T Invoke<T>(Func<T> func)
        {
            var result = default(T);
            if (UIHost.Context != null) UIHost.Context.Send(_ => result = func(), null);
            else lock (_sync) result = func();
            return result;
        }

        public void BeginInvoke(Action action)
        {
            if (UIHost.Context != null) UIHost.Context.Post(_ => action(), null);
            else Invoke(action);
        }

        public bool CheckAccess() => Monitor.IsEntered(_sync);
    }
}
