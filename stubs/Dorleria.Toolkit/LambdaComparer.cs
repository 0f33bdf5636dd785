// Stand-in for the maker's Dorleria.Toolkit (not public): LambdaComparer.
using System;
using System.Collections.Generic;

namespace Dorleria.Toolkit
{
    /// <summary>Equality by a comparison function (all items hash alike, so the function decides).</summary>
    public class LambdaComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;

        public LambdaComparer(Func<T, T, bool> equals)
        {
            _equals = equals;
        }

        public bool Equals(T x, T y) => _equals(x, y);

        public int GetHashCode(T obj) => 0;
    }
}
