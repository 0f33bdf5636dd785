// Stand-in for the maker's Dorleria.Toolkit (not public): DataEventArgs.
using System;

namespace Dorleria.Toolkit.Patterns.EventAggregator
{
    public class DataEventArgs<T> : EventArgs
    {
        public DataEventArgs(T value) => Value = value;

        public T Value { get; }
    }
}
