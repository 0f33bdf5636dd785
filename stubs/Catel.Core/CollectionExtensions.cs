// Stand-in for Catel.Core 4 (not served): CollectionExtensions (ForEach, MoveItemUp/MoveItemDown).
using System;
using System.Collections;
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

        public static void ForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {
            foreach (var item in collection) action(item);
        }

        /// <summary>Moves the item one place towards the start; false when it is first or not in the list.</summary>
        public static bool MoveItemUp(this IList list, object item) => MoveItem(list, item, -1);

        /// <summary>Moves the item one place towards the end; false when it is last or not in the list.</summary>
        public static bool MoveItemDown(this IList list, object item) => MoveItem(list, item, 1);

        private static bool MoveItem(IList list, object item, int step)
        {
            var index = list.IndexOf(item);
            var newIndex = index + step;
            if (index < 0 || newIndex < 0 || newIndex >= list.Count) return false;
            list.RemoveAt(index);
            list.Insert(newIndex, item);
            return true;
        }
    }
}
