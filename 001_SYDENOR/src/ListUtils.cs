/*
 * Builds small lists: a one-item list, or count consecutive integers from start, where
 * CreateRange(3, 4) gives 3, 4, 5, 6.
 */
using System.Collections.Generic;

namespace SYDENOR{
    public static class ListUtils
    {
        public static List<T> ToList<T>(T item)
        {
            return new List<T>(1) { item };
        }

        public static List<int> CreateRange(int start, int count)
        {
            var list = new List<int>(count);
            for (int i = start; i < start + count; i++)
            {
                list.Add(i);
            }

            return list;
        }
    }
}
