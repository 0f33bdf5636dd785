// Stand-in for Catel.Core 4 (not served): CollectionExtensions.ForEach.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Catel.Collections
{
    public static class CollectionExtensions
    {
        public static void ForEach<T>(this ICollection<T> collection, Action<T> action)
        {
            foreach (var item in collection.ToList())
                action(item);
        }
    }
}
