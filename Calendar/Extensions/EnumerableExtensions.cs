/*
 * LINQ-style helpers: lazy de-duplication by a key, copying a sequence into an
 * ObservableCollection for binding, and adding many items to a collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Calendar.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Keeps the first item of each key, in order.
        /// </summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            foreach (var item in source)
            {
                // HashSet.Add returns false for a key already seen, so keys a, b, a yield only the
                // first two items. The set is created when enumeration starts, so each enumeration
                // begins with an empty one.
                if (seen.Add(keySelector(item)))
                {
                    yield return item;
                }
            }
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                // Items are added one at a time, so an ObservableCollection target raises one
                // change notification per item.
                collection.Add(item);
            }
        }
    }
}
