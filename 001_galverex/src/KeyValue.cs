using System.Collections.Generic;

namespace galverex
{
    /// <summary>
    /// Mutable key with one value; converts to and from KeyValuePair.
    /// </summary>
    public class KeyValue<TKey, TValue>
    {
        public TKey Key { get; set; }

        public TValue Value { get; set; }

        public KeyValue()
        {
        }

        public KeyValue(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Each conversion builds a new object, so later changes to Key or Value on one side do not
        /// affect the other.
        /// </summary>
        public static implicit operator KeyValue<TKey, TValue>(KeyValuePair<TKey, TValue> kv)
            => new KeyValue<TKey, TValue>(kv.Key, kv.Value);

        public static implicit operator KeyValuePair<TKey, TValue>(KeyValue<TKey, TValue> kv)
            => new KeyValuePair<TKey, TValue>(kv.Key, kv.Value);
    }
}
