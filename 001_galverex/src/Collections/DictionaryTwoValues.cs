/*
 * Stores two values per key in two dictionaries kept in step, so each key maps to a pair and
 * entries can be read as KeyValueTriplet objects by key or by position. Each mutator touches both
 * dictionaries, and SetValue1 and SetValue2 fill the other side with a default so the key is added
 * to both. The triplet and quadruplet classes are immutable holders; the triplet converts
 * implicitly to and from a key paired with a KeyValuePair of the two values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace galverex.Collections
{
    public class DictionaryTwoValues<TKey, TValue1, TValue2> : IEnumerable<KeyValueTriplet<TKey, TValue1, TValue2>>
    {
        /// <summary>
        /// dico1 and dico2 share one key set; Count, Keys and positional access read dico1.
        /// </summary>
        Dictionary<TKey, TValue1> dico1;
        Dictionary<TKey, TValue2> dico2;
        /// <summary>
        /// The labels default to these names and change only through the three-argument
        /// constructor.
        /// </summary>
        public string LabelKey { get; } = "Key";
        public string LabelValue1 { get; } = "Value1";
        public string LabelValue2 { get; } = "Value2";

        public int Count => dico1.Count;

        /// <summary>
        /// Getting a missing key throws KeyNotFoundException from the dictionary indexer; setting
        /// adds or overwrites the key in both dictionaries.
        /// </summary>
        public KeyValuePair<TValue1, TValue2> this[TKey key]
        {
            get
            {
                return new KeyValuePair<TValue1, TValue2>(dico1[key], dico2[key]);
            }
            set
            {
                dico1[key] = value.Key;
                dico2[key] = value.Value;
            }
        }

        /// <summary>
        /// Position follows dico1's enumeration order, and ElementAt walks it from the start, so
        /// each lookup costs O(index).
        /// </summary>
        public KeyValueTriplet<TKey, TValue1, TValue2> this[int index]
        {
            get
            {
                var kvv1 = dico1.ElementAt(index);
                var value2 = dico2[kvv1.Key];
                return new KeyValueTriplet<TKey, TValue1, TValue2>(kvv1.Key, kvv1.Value, value2);
            }
        }

        public ICollection<TKey> Keys => dico1.Keys;

        public ICollection<TValue1> Values1 => dico1.Values;

        public ICollection<TValue2> Values2 => dico2.Values;

        public DictionaryTwoValues()
        {
            dico1 = new Dictionary<TKey, TValue1>();
            dico2 = new Dictionary<TKey, TValue2>();
        }

        public DictionaryTwoValues(string labelKey, string labelValue1, string labelValue2)
        {
            dico1 = new Dictionary<TKey, TValue1>();
            dico2 = new Dictionary<TKey, TValue2>();
            LabelKey = labelKey;
            LabelValue1 = labelValue1;
            LabelValue2 = labelValue2;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, and dico1 is added first, so a duplicate fails
        /// before dico2 changes.
        /// </summary>
        public void Add(KeyValueTriplet<TKey, TValue1, TValue2> kvv)
        {
            dico1.Add(kvv.Key, kvv.Value1);
            dico2.Add(kvv.Key, kvv.Value2);
        }

        public void Add(TKey key, TValue1 value1, TValue2 value2)
        {
            dico1.Add(key, value1);
            dico2.Add(key, value2);
        }

        public void Clear()
        {
            dico1.Clear();
            dico2.Clear();
        }

        /// <summary>
        /// &amp;&amp; short-circuits, so dico2 is tried only when dico1 held the key, and true
        /// means both were removed.
        /// </summary>
        public bool Remove(TKey key)
        {
            return dico1.Remove(key) && dico2.Remove(key);
        }

        public bool Remove(KeyValueTriplet<TKey, TValue1, TValue2> kvv)
        {
            return dico1.Remove(kvv.Key) && dico2.Remove(kvv.Key);
        }

        public bool ContainsKey(TKey key)
        {
            return dico1.ContainsKey(key) && dico2.ContainsKey(key);
        }

        public TValue1 GetValue1(TKey key)
        {
            return dico1[key];
        }

        public TValue2 GetValue2(TKey key)
        {
            return dico2[key];
        }

        /// <summary>
        /// Example: SetValue1(k, 5) on an empty instance stores (k, 5, default(TValue2)), so both
        /// dictionaries hold the key.
        /// </summary>
        public void SetValue1(TKey key, TValue1 newValue1)
        {
            if (!dico2.ContainsKey(key))
            {
                dico2[key] = default(TValue2);
            }
            dico1[key] = newValue1;
        }

        public void SetValue2(TKey key, TValue2 newValue2)
        {
            if (!dico1.ContainsKey(key))
            {
                dico1[key] = default(TValue1);
            }
            dico2[key] = newValue2;
        }

        /// <summary>
        /// Each this[i] restarts an ElementAt walk, so copying n entries takes O(n²) steps; each
        /// element is a fresh copy of the triplet.
        /// </summary>
        public KeyValueTriplet<TKey, TValue1, TValue2>[] ToArray()
        {
            var values = new KeyValueTriplet<TKey, TValue1, TValue2>[dico1.Count];
            for (var i = 0; i < dico1.Count; i++)
            {
                values[i] = new KeyValueTriplet<TKey, TValue1, TValue2>(this[i]);
            }

            return values;
        }

        /// <summary>
        /// Count is re-read every step and each item is fetched by position, so the same quadratic
        /// cost applies.
        /// </summary>
        public IEnumerator<KeyValueTriplet<TKey, TValue1, TValue2>> GetEnumerator()
        {
            for (var i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class KeyValueTriplet<TKey, TValue1, TValue2>
    {
        public TKey Key { get; }

        public TValue1 Value1 { get; }

        public TValue2 Value2 { get; }

        public KeyValueTriplet(TKey keyini, TValue1 value1ini, TValue2 value2ini)
        {
            Key = keyini;
            Value1 = value1ini;
            Value2 = value2ini;
        }

        public KeyValueTriplet(KeyValueTriplet<TKey, TValue1, TValue2> kvv)
        {
            Key = kvv.Key;
            Value1 = kvv.Value1;
            Value2 = kvv.Value2;
        }

        /// <summary>
        /// Lets a KeyValuePair whose value is a pair, as in Dictionary&lt;TKey,
        /// KeyValuePair&lt;TValue1, TValue2&gt;&gt;, be assigned straight to a triplet; the reverse
        /// operator below rebuilds that shape.
        /// </summary>
        public static implicit operator KeyValueTriplet<TKey, TValue1, TValue2>(
            KeyValuePair<TKey, KeyValuePair<TValue1, TValue2>> kv)
            => new KeyValueTriplet<TKey, TValue1, TValue2>(kv.Key, kv.Value.Key, kv.Value.Value);

        public static implicit operator KeyValuePair<TKey, KeyValuePair<TValue1, TValue2>>(
            KeyValueTriplet<TKey, TValue1, TValue2> kvv)
            => new KeyValuePair<TKey, KeyValuePair<TValue1, TValue2>>(
                kvv.Key,
                new KeyValuePair<TValue1, TValue2>(kvv.Value1, kvv.Value2)
            );
    }

    /// <summary>
    /// Immutable four-field holder with no conversions.
    /// </summary>
    public class KeyValueQuadruplet<TKey, TValue1, TValue2, TValue3>
    {
        public TKey Key { get; }

        public TValue1 Value1 { get; }

        public TValue2 Value2 { get; }

        public TValue3 Value3 { get; }

        public KeyValueQuadruplet(TKey keyini, TValue1 value1ini, TValue2 value2ini, TValue3 value3ini)
        {
            Key = keyini;
            Value1 = value1ini;
            Value2 = value2ini;
            Value3 = value3ini;
        }
    }
}
