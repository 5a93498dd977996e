/*
 * Two LINQ-style helpers over any sequence: running an action per item and building a dictionary
 * keyed by a selector.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SYDENOR
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {
            // Checked first so a null action throws before the sequence is enumerated.
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            foreach (T item in collection)
            {
                action(item);
            }
        }
        
        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<TValue> enumerable, Func<TValue, TKey> keyGetter)
        {
            Dictionary<TKey, TValue> newDict = new Dictionary<TKey, TValue>();
            foreach (TValue item in enumerable)
            {
                // Dictionary.Add throws ArgumentException when two items map to the same key.
                newDict.Add(keyGetter(item), item);
            }

            return newDict;
        }
    }
}
