// Stand-in for the maker's Dorleria.Toolkit (not public): LambdaFactory, a factory made of a function.
using System;

namespace Dorleria.Toolkit.Patterns
{
    public class LambdaFactory<T>
    {
        private readonly Func<T> _create;

        public LambdaFactory(Func<T> create) { _create = create; }

        public T Create() => _create();
    }
}
