/*
 * Extension helpers that wrap, copy or combine dictionary-like collections into the standard
 * dictionary types.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using galverex.CollectionExtensions;

namespace galverex.Collections
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class DictionaryExtension
    {
        /// <summary>
        /// Get a read-only view of this dictionary.
        /// </summary>
        public static ReadOnlyDictionary<TKey, TValue> AsReadOnly<TKey, TValue>(this IDictionary<TKey, TValue> dict)
        {
            return new ReadOnlyDictionary<TKey, TValue>(dict);
        }

        /// <summary>
        /// The two selector arguments make this call bind to LINQ's Enumerable.ToDictionary rather
        /// than to itself, giving a mutable copy.
        /// </summary>
        public static IDictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dict) =>
            dict.ToDictionary(x => x.Key, x => x.Value);


        /// <summary>
        /// Copies dict1 and then dict2 into a new dictionary through the indexer, so dict2 wins on
        /// shared keys: {a:1} merged with {a:2} gives {a:2}. A null side is skipped.
        /// </summary>
        public static Dictionary<TKey, TValue> Merge<TKey, TValue>(
           this IEnumerable<KeyValuePair<TKey, TValue>> dict1,
           IEnumerable<KeyValuePair<TKey, TValue>> dict2)
        {
            var dict = new Dictionary<TKey, TValue>();

            dict1?.ForEach(x =>
                {
                    dict[x.Key] = x.Value;
                });
            dict2?.ForEach(x =>
               {
                   dict[x.Key] = x.Value;
               });

            return dict;
        }
    }
}
