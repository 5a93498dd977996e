/*
 * Extension helpers for lists: in-place shuffling and random picks, null-tolerant search and
 * counting, text joining, end-relative access, conditional adds, reordering, resizing, index
 * clamping and filtering by runtime type. Shuffle draws from one shared System.Random, while the
 * single-item picks use UnityEngine.Random, so seeding UnityEngine.Random affects only the picks.
 * Mutating methods change the list passed in rather than a copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SYDENOR
{
    public static class ListExtensions
    {
        #region Randomization

        /// <summary>
        /// Created once with the default constructor, so shuffle order cannot be reproduced by
        /// seeding UnityEngine.Random.
        /// </summary>
        private static System.Random _rand = new System.Random();

        /// <summary>
        /// Fisher–Yates in place: n walks from the last index down to 1 and swaps slot n with a
        /// random k in 0..n. For three items, n=2 picks k from 0..2, then n=1 picks k from 0..1,
        /// giving each of the 6 orders an equal chance.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k = _rand.Next(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        /// <summary>
        /// Shuffles the given list itself and returns that same instance, not a shuffled copy.
        /// </summary>
        public static IList<T> Shuffled<T>(this IList<T> list)
        {
            Shuffle(list);
            return list;
        }

        public static T RandomItem<T>(this IList<T> list)
        {
            if (list.Count == 0)
            {
                return default(T);
            }
            // The int overload of Random.Range excludes its maximum, so the index is 0..Count-1.
            return list[Random.Range(0, list.Count)];
        }

        /// <summary>
        /// Example: start 2 and count 3 call Random.Range(2, 5), giving index 2, 3 or 4; only an
        /// empty list is caught before indexing.
        /// </summary>
        public static T RandomItemInRange<T>(this IList<T> list, int start, int count)
        {
            if (list.Count == 0)
            {
                return default(T);
            }
            // Picks from the count items beginning at start; the range is not checked against Count.
            return list[Random.Range(start, start + count)];
        }
        
        #endregion

        public static List<T> Clone<T>(this List<T> list)
        {
            // Shallow copy: elements are shared, and a null list stays null.
            return list == null ? (List<T>)null : new List<T>(list);
        }

        public static int CountMatches<T>(this IList<T> list, Predicate<T> match)
        {
            int matches = 0;
            // A null list counts as zero matches rather than throwing.
            if(list != null)
            {
                foreach (T item in list)
                {
                    if (match(item))
                    {
                        matches++;
                    }
                }
            }

            return matches;
        }

        public static bool ContainsOne<T>(this IList<T> list, Predicate<T> match)
        {
            if(list != null)
            {
                foreach (T item in list)
                {
                    if (match(item))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Both lists must be non-null, otherwise false; an empty list is contained in any base
        /// list, and duplicates in list need only one copy in baseList.
        /// </summary>
        public static bool ContainsAll<T>(this IList<T> baseList, IList<T> list)
        {
            if(baseList != null && list != null) 
            {
                foreach (T item in list)
                {
                    if(!baseList.Contains(item))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        
        public static int IndexOf<T>(this IList<T> list, Predicate<T> match)
        {
            if(list != null) 
            {
                for (int i = 0; i < list.Count; ++i)
                {
                    if(match(list[i]))
                    {
                        return i;
                    }
                }
            }
            // -1 covers both a null list and no match, as with List<T>.IndexOf.
            return -1;
        }
        
        public static int IndexOf<T>(this IList<T> list, T item)
        {
            // Calls Equals on each element, so the list's elements must be non-null for this
            // lookup.
            return list.IndexOf(s => s.Equals(item));
        }

        public static bool ContentEquals<T>(this IList<T> list, IList<T> other)
        {
            if (list.Count != other.Count)
            {
                return false;
            }

            for(int i = 0; i < list.Count; ++i)
            {
                // Order matters and object.Equals handles nulls: [1, 2] against [2, 1] is false,
                // [null] against [null] is true.
                if(!object.Equals(list[i], other[i]))
                {
                    return false;
                }
            }
            return true;
        }
        
        public static string ToLines<T>(this IList<T> list)
        {
            return list.ToStringList("\n");
        }

        public static string ToStringList<T>(this IList<T> list, char separator)
        {
            return list.ToStringList(separator.ToString());
        }

        public static string ToStringList<T>(this IList<T> list, string separator)
        {
            if (list == null || list.Count == 0)
            {
                return "";
            }
            
            string[] array = new string[list.Count];

            for(int i = 0; i < list.Count; ++i)
            {
                var item = list[i];
                // Null items become empty strings: [a, null, b] joined by ',' gives 'a,,b'.
                array[i] = item == null ? string.Empty : item.ToString();
            }
            
            return string.Join(separator, array);
        }

        public static string ConcatValues(this List<string> list)
        {
            return string.Join(string.Empty, list.ToArray());
        }

        public static T GetFromEnd<T>(this IList<T> list, int index)
        {
            // Index 0 is the last item; with Count 5, index 1 reads position 3.
            return list[list.Count - 1 - index];
        }

        public static T GetLast<T>(this IList<T> list) 
        {
            return list[list.Count - 1];
        }

        public static T GetLast<T>(this IList<T> list, Predicate<T> match) 
        {
            // Scans from the end, so the last match wins; default(T) when nothing matches.
            for (int i = list.Count - 1; i >= 0; --i)
            {
                T item = list[i];
                if(match(item))
                {
                    return item;
                }
            }
            return default(T);
        }
        
        public static void RemoveLast<T>(this IList<T> list)
        {
            list.RemoveAt(list.Count - 1);
        }
        
        public static int SumInt<T>(this IList<T> list, Func<T, int> func)
        {
            int sum = 0;
            foreach (var item in list)
            {
                sum += func(item);
            }
            return sum;
        }
        
        public static long SumLong<T>(this IList<T> list, Func<T, long> func)
        {
            long sum = 0;
            foreach (var item in list)
            {
                sum += func(item);
            }
            return sum;
        }
        
        public static float SumFloat<T>(this IList<T> list, Func<T, float> func)
        {
            float sum = 0;
            foreach (var item in list)
            {
                sum += func(item);
            }
            return sum;
        }
        
        /// <summary>
        /// Returns whether the item was added; for value types the null check never fails, so they
        /// are always added.
        /// </summary>
        public static bool AddNotNull<T>(this IList<T> list, T item)
        {
            if (item != null)
            {
                list.Add(item);
                return true;
            }

            return false;
        }
        
        public static bool AddIfNew<T>(this IList<T> list, T item)
        {
            if (!list.Contains(item))
            {
                list.Add(item);
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Each item is checked against the list as it grows, so repeats inside items are also
        /// added only once.
        /// </summary>
        public static void AddRangeIfNew<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                AddIfNew(list, item);
            }
        }
        
        /// <summary>
        /// Lets an IList&lt;T&gt; take a sequence of a derived type, adding items one by one.
        /// </summary>
        public static void AddRange<T, SubType>(this IList<T> list, IEnumerable<SubType> items) where SubType: T
        {
            foreach (SubType item in items)
            {
                list.Add(item);
            }
        }

        public static void MoveMatchingItem<T>(this IList<T> list, int index, Predicate<T> match)
        {
            int prevIndex = list.IndexOf(match);
            if(prevIndex == -1)
            {
                return;
            }
            // Example: [a, b, c] with a match on c and index 0 gives [c, a, b].
            MoveItem(list, index, list[prevIndex]);
        }

        public static void MoveItem<T>(this IList<T> list, int index, T item)
        {
            if (item == null)
            {
                return;
            }
            
            // Remove then Insert means index counts positions after the removal; an item not yet
            // in the list is simply inserted, so the list grows by one.
            list.Remove(item);
            list.Insert(index, item);
        }

        public static void Move<T>(this IList<T> list, int oldIndex, int newIndex)
        {
            // newIndex applies after the removal: [a, b, c, d] with Move(0, 2) gives [b, c, a, d].
            var item = list[oldIndex];
            list.RemoveAt(oldIndex);
            list.Insert(newIndex, item);
        }

        /// <summary>
        /// Grows by appending new T() instances; shrinks by dropping items from the end, in one
        /// RemoveRange call when the list is a List&lt;T&gt;. Example: size 2 on five items keeps
        /// the first two.
        /// </summary>
        public static void SetSize<T>(this IList<T> list, int size) where T : new()
        {
            if (list.Count < size)
            {
                while (list.Count < size)
                {
                    list.Add(new T());
                }
            }
            else
            {
                List<T> newList = list as List<T>;
                if (newList != null && list.Count > size)
                {
                    newList.RemoveRange(size, list.Count - size);
                    return;
                }
                while (list.Count > size)
                {
                    list.RemoveAt(list.Count - 1);
                }
            }
        }

        public static bool IsValidIndex<T>(this IList<T> list, int index)
        {
            return index >= 0 && index < list.Count;
        }

        public static int ClampIndex(this IList list, int index)
        {
            if (index < 0)
            {
                return 0;
            }

            // With Count 5, index 9 becomes 4; on an empty list any index of 0 or more yields -1.
            if (index >= list.Count)
            {
                return list.Count - 1;
            }

            return index;
        }
        
        public static int ClampIndex<T>(this IList<T> list, int index)
        {
            if (index < 0)
            {
                return 0;
            }

            // Same clamping as the non-generic overload, for IList<T>.
            if (index >= list.Count)
            {
                return list.Count - 1;
            }

            return index;
        }

        public static T First<T>(this IList<T> list)
        {
            // Unlike LINQ's First, returns default(T) on an empty list instead of throwing.
            if (list.Count > 0)
            {
                return list[0];
            }
            return default(T);
        }
        
        public static List<TSubType> GetMatchingTypes<T, TSubType>(this IList<T> list) where TSubType : class, T
        {
            List<TSubType> subTypeList = new List<TSubType>();

            foreach (T item in list)
            {
                // The as cast keeps items whose runtime type is TSubType or derives from it, in
                // their original order; nulls are skipped.
                TSubType matchItem = item as TSubType;
                if (matchItem != null)
                {
                    subTypeList.Add(matchItem);
                }
            }
            return subTypeList;
        }
    }
}
