// Stand-in for the dispatcher Catel's DispatcherHelper hands out (WPF's, not run here): calls run on the caller's thread, one at a time.
using System;
using System.Threading;

namespace Catel.Windows.Threading
{
    internal class Dispatcher
    {
        private readonly object _sync = new object();

        public void Invoke(Action action)
        {
            lock (_sync) action();
        }

        public T Invoke<T>(Func<T> func)
        {
            lock (_sync) return func();
        }

        public void BeginInvoke(Action action) => Invoke(action);

        public bool CheckAccess() => Monitor.IsEntered(_sync);
    }
}
