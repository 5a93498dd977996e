/*
 * Bulk and bucket helpers for generic dictionaries: adding pairs with or without duplicate
 * tolerance, appending into per-key list or set buckets created on first use, counting keys,
 * removing several keys and reading a first key.
 */
using System.Collections.Generic;

namespace SYDENOR
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Uses Add, so a key already present, or repeated inside other, makes Dictionary throw
        /// ArgumentException partway, with earlier pairs already added.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, ICollection<KeyValuePair<TKey, TValue>> other)
        {
            foreach (KeyValuePair<TKey, TValue> item in other)
            {
                dictionary.Add(item.Key, item.Value);
            }
        }
        
        /// <summary>
        /// Existing keys are skipped, or overwritten by the incoming value when mergeValues is
        /// true; a key repeated inside other is added once and then treated as existing.
        /// </summary>
        public static void AddRangeIfNew<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, ICollection<KeyValuePair<TKey, TValue>> other, bool mergeValues = false)
        {
            foreach (KeyValuePair<TKey, TValue> item in other)
            {
                if (dictionary.ContainsKey(item.Key))
                {
                    if(mergeValues)
                    {
                        dictionary[item.Key] = item.Value;
                    }
                    continue;
                }
                dictionary.Add(item.Key, item.Value);
            }
        }

        public static void AddInList<TKey, TValue>(this IDictionary<TKey, List<TValue>> dictionary, TKey key, TValue value)
        {
            // A missing key gets a new empty bucket stored under it before the add, so later calls
            // append to that same collection.
            if (!dictionary.TryGetValue(key, out List<TValue> val))
            {
                val = new List<TValue>();
                dictionary[key] = val;
            }
            val.Add(value);
        }
        
        public static void AddInHashSet<TKey, TValue>(this IDictionary<TKey, HashSet<TValue>> dictionary, TKey key, TValue value)
        {
            if (!dictionary.TryGetValue(key, out HashSet<TValue> val))
            {
                val = new HashSet<TValue>();
                dictionary[key] = val;
            }
            val.Add(value);
        }
        
        /// <summary>
        /// Missing keys start at 1: two calls on a new key leave 2.
        /// </summary>
        public static void Increment<TKey>(this IDictionary<TKey, int> dictionary, TKey key)
        {
            if (dictionary.TryGetValue(key, out int value))
            {
                dictionary[key] = value + 1;
            }
            else
            {
                dictionary[key] = 1;
            }
        }

        /// <summary>
        /// Absent keys are ignored, since Remove just returns false for them.
        /// </summary>
        public static void RemoveRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<TKey> keys)
        {
            foreach (TKey key in keys)
            {
                dictionary.Remove(key);
            }
        }
        
        /// <summary>
        /// Which key comes first follows the dictionary's enumeration order, which Dictionary does
        /// not guarantee.
        /// </summary>
        public static TKey GetFirstKey<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            IEnumerator<TKey> e = dictionary.Keys.GetEnumerator();
            e.MoveNext();
            return e.Current;
        }
    }
}
