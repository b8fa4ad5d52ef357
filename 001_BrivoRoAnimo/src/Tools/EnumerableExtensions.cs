/*
 * Helpers over concrete List, Dictionary and HashSet types: predicate counts, key-based search and
 * selection, sizing, safe indexing, and copies into pooled lists. Apart from ForEach, the loops
 * run over the concrete collection types rather than IEnumerable. Ownership of each returned
 * PooledList passes to the caller, which elsewhere in this code releases such lists with using.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using BrivoRo.Animo.Numerics;

// ReSharper disable LoopCanBePartlyConvertedToQuery
// ReSharper disable ForCanBeConvertedToForeach

namespace BrivoRo.Animo.Tools
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Direction for FirstByOrDefault: Ascending picks the smallest key and Descending the
        /// largest.
        /// </summary>
        public enum Orders
        {
            Ascending,
            Descending
        }
        
        /// <summary>
        /// Walks the list once and counts the items for which predicate is true; an empty list
        /// gives 0.
        /// </summary>
        public static int CountNonAlloc<T>(this List<T> list, Predicate<T> predicate)
        {
            int count = 0;
            foreach (T t in list)
            {
                if (predicate(t))
                    count++;
            }

            return count;
        }
        /// <summary>
        /// Same count over a dictionary's values.
        /// </summary>
        public static int CountNonAlloc<T, T1>(this Dictionary<T1, T>.ValueCollection list, Predicate<T> predicate)
        {
            int count = 0;
            foreach (T t in list)
            {
                if (predicate(t))
                    count++;
            }

            return count;
        }
        /// <summary>
        /// Lets a KeyValuePair be taken apart in tuple form, as in the foreach over adjacency
        /// counts in BreadthSearch.GetPeripheralCells.
        /// </summary>
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> kvp, out TKey key, out TValue value)
        {
            key = kvp.Key;
            value = kvp.Value;
        }
        
        /// <summary>
        /// Compares indexer's result for each item with key through IEquatable.Equals and stops at
        /// the first match.
        /// </summary>
        public static bool ContainsBy<TItem, TKey>(this List<TItem> list, Func<TItem, TKey> indexer, TKey key) where TKey : IEquatable<TKey>
        {
            foreach (TItem titem in list)
            {
                if (indexer(titem).Equals(key)) return true;
            }
            return false;
        }

        /// <summary>
        /// Copies items in index order, keeping only those that filter accepts; a null filter
        /// copies all of them.
        /// </summary>
        public static PooledList<T> GetPooledCopy<T>(this IReadOnlyList<T> list, Predicate<T> filter = null)
        {
            PooledList<T> pool = PooledList<T>.Acquire(out List<T> l);
            for (int i = 0; i < list.Count; i++)
            {
                T toCopy = list[i];
                if (filter == null || filter(toCopy))
                    l.Add(toCopy);
            }

            return pool;
        }
        
        public static PooledList<TV> GetPooledCopy<TK, TV>(this Dictionary<TK, TV>.ValueCollection list, Predicate<TV> filter = null)
        {
            PooledList<TV> pool = PooledList<TV>.Acquire(out List<TV> l);
            foreach (TV toCopy in list)
            {
                if (filter == null || filter(toCopy))
                    l.Add(toCopy);
            }

            return pool;
        }
        
        public static PooledList<TK> GetPooledCopy<TK, TV>(this Dictionary<TK, TV>.KeyCollection list, Predicate<TK> filter = null)
        {
            PooledList<TK> pool = PooledList<TK>.Acquire(out List<TK> l);
            foreach (TK toCopy in list)
            {
                if (filter == null || filter(toCopy))
                    l.Add(toCopy);
            }

            return pool;
        }
        
        public static PooledList<KeyValuePair<TK, TV>> GetPooledCopy<TK, TV>(this Dictionary<TK, TV> list, Predicate<KeyValuePair<TK, TV>> filter = null)
        {
            PooledList<KeyValuePair<TK, TV>> pool = PooledList<KeyValuePair<TK, TV>>.Acquire(out List<KeyValuePair<TK, TV>> l);
            foreach (KeyValuePair<TK, TV> toCopy in list)
            {
                if (filter == null || filter(toCopy))
                    l.Add(toCopy);
            }

            return pool;
        }

        public static PooledList<T> GetPooledCopy<T>(this HashSet<T> list, Predicate<T> filter = null)
        {
            PooledList<T> pool = PooledList<T>.Acquire(out List<T> l);
            foreach (T toCopy in list)
            {
                if (filter == null || filter(toCopy))
                    l.Add(toCopy);
            }

            return pool;
        }

        /// <summary>
        /// Runs action on each item through the IEnumerable enumerator.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> ts, Action<T> action)
        {
            foreach (T t in ts)
            {
                action(t);
            }
        }

        /// <summary>
        /// Returns whichever element the set's enumerator yields first, even when the set holds
        /// several, and default when it is empty.
        /// </summary>
        public static T SingleOrDefault<T>(this HashSet<T> set)
        {
            using HashSet<T>.Enumerator enumerator = @set.GetEnumerator();
            if (!enumerator.MoveNext()) return default;
            return enumerator.Current;
        }
        
        /// <summary>
        /// Gives null when i is at or past Count instead of throwing.
        /// </summary>
        public static T TryGetClass<T>(this IReadOnlyList<T> list, int i) where T : class
        {
            return i < list.Count ? list[i] : null;
        }
        
        public static T? TryGetStruct<T>(this IReadOnlyList<T> list, int i) where T : struct
        {
            return i < list.Count ? list[i] : null;
        }

        /// <summary>
        /// Trims or pads to size: a list of 5 with size 3 loses its last 2 items, and with size 7
        /// it gains two defaultValue items.
        /// </summary>
        public static void SetSize<T>(this List<T> list, int size, T defaultValue = default)
        {
            if (size < list.Count)
            {
                int toRemove = list.Count - size;
                list.RemoveRange(size, toRemove);
            }
            else if (size > list.Count)
            {
                for (int i = list.Count; i < size; i++)
                {
                    list.Add(defaultValue);
                }
            }
        }
        
        /// <summary>
        /// Scans once, keeping the best item; strict comparisons mean ties keep the earliest, e.g.
        /// keys 3,1,1 in ascending order return the second item. An empty list gives defaultValue.
        /// </summary>
        public static TItem FirstByOrDefault<TItem, TKey>(this List<TItem> list, Func<TItem,TKey> selector, Orders order = Orders.Ascending, TItem defaultValue = default) where TKey : IComparable<TKey>
        {
            if (list.Count <= 0) return defaultValue;
            TItem min = list[0];
            TKey minKey = selector(min);
            for (int i = 1; i < list.Count; i++)
            {
                TItem item = list[i];
                TKey key = selector(item);
                bool shouldChange = order switch
                {
                    Orders.Ascending => key.CompareTo(minKey) < 0,
                    Orders.Descending => key.CompareTo(minKey) > 0,
                    _ => throw new ArgumentOutOfRangeException(nameof(order), order, null)
                };
                if (shouldChange)
                {
                    minKey = key;
                    min = item;
                }
            }
            return min;
        }
    }
}
