// Stand-in for Catel.Core 4 (not served): AsyncEventHandler.
using System;

namespace Catel
{
    public delegate System.Threading.Tasks.Task AsyncEventHandler<TEventArgs>(object sender, TEventArgs e) where TEventArgs : EventArgs;
}
