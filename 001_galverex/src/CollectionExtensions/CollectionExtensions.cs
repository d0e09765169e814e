/*
 * Remove deletes each element matching a predicate and returns the removed ones read-only;
 * AddRange adds a sequence's elements one by one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace galverex.CollectionExtensions
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class CollectionExtensions
    {
        public static IList<T> Remove<T>(this ICollection<T> collection, Func<T, bool> predicate)
        {
            var result = new List<T>();

            foreach (var v in collection) if (predicate(v)) result.Add(v);

            // Matches are collected first so the collection is not modified while it is
            // enumerated; each match removes one equal instance.
            foreach (var v in result) collection.Remove(v);

            return result.AsReadOnly();
        }
        public static void AddRange<T>(this ICollection<T> target, IEnumerable<T> source)
        {
            source.ForEach(target.Add);
        }
    }
}
