/*
 * Helpers for HashSet: reading one element, copying, joining elements into text and adding values
 * projected from another sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYDENOR
{
    public static class HashSetExtensions
    {
        /// <summary>
        /// Returns whichever element enumeration yields first; HashSet defines no particular order.
        /// </summary>
        public static T First<T>(this HashSet<T> hashSet)
        {
            using (HashSet<T>.Enumerator e = hashSet.GetEnumerator())
            {
                e.MoveNext();
                return e.Current;
            }
        }

        public static HashSet<T> Clone<T>(this HashSet<T> hashSet)
        {
            // Shallow copy; this constructor uses the default equality comparer, so a custom
            // comparer on the source is not carried over.
            return hashSet == null ? (HashSet<T>)null : new HashSet<T>(hashSet);
        }
        
        public static string ToStringList<T>(this HashSet<T> list, char separator)
        {
            return list.ToStringList(separator.ToString()); 
        }

        public static string ToStringList<T>(this HashSet<T> list, string separator)
        {
            if (list == null || list.Count == 0)
            {
                return "";
            }
            
            string[] array = new string[list.Count];
            int index = 0;

            foreach (var item in list)
            {
                // Null elements become empty strings, so the separator still appears for them.
                array[index] = item == null ? string.Empty : item.ToString();
                ++index;
            }
            
            return string.Join(separator, array);
        }
        
        public static void UnionWith<S, T>(this HashSet<S> hashSet, IEnumerable<T> other, Func<T, S> getter)
        {
            foreach (var item in other)
            {
                // Items that project to the same value collapse to one entry.
                hashSet.Add(getter(item));
            }
        }
    }
}
