// Stand-in for Catel.Core's Catel.Collections.DictionaryExtensions.AddRange (called by WeltetorDbService).
using System.Collections.Generic;

namespace Catel.Collections
{
    public static class DictionaryExtensions
    {
        /// <summary>Adds the source's pairs to the target; an existing key is overwritten only when asked.</summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> target, IDictionary<TKey, TValue> source, bool overwriteExisting)
        {
            foreach (var pair in source)
                if (overwriteExisting || !target.ContainsKey(pair.Key))
                    target[pair.Key] = pair.Value;
        }
    }
}
