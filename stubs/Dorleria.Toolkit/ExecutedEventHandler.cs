// Stand-in for the maker's Dorleria.Toolkit (not public): ExecutedEventHandler.
using System;

namespace Dorleria.Toolkit.WPF
{
    public class ExecutedEventHandler : EventArgs
    {
        public ExecutedEventHandler(object parameter) => Parameter = parameter;

        public object Parameter { get; }
    }
}
