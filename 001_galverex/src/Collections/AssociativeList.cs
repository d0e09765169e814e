/*
 * Keeps items in a dictionary keyed by a value taken from each item, and exposes them as a
 * collection of items rather than key-value pairs. Adding and removing items derive the key
 * through GetKey, while RemoveKey and the lookups take keys directly. A read-only view shares the
 * same dictionary and blocks the guarded mutators. An implicit conversion hands out that
 * dictionary directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace galverex.Collections
{
    public class AssociativeList<TKey, T> : IEnumerable, ICollection<T> where TKey : IEquatable<TKey>
    {
        readonly Func<T, TKey> _keySelector;
        readonly PropertyInfo _keyPropertyInfo;
        public string KeyProperty { get; }

        private readonly Dictionary<TKey, T> _items = new Dictionary<TKey, T>();

        public AssociativeList(Func<T, TKey> keySelector)
        {
            KeyProperty = null;
            _keyPropertyInfo = null;
            _keySelector = keySelector;
        }

        /// <summary>
        /// Copy constructor used by AsReadonly: it reuses the same dictionary object, so later
        /// changes made through the original list appear in the read-only view.
        /// </summary>
        private AssociativeList(AssociativeList<TKey, T> other)
        {
            _items = other._items;
            KeyProperty = other.KeyProperty;
            _keySelector = other._keySelector;
            _keyPropertyInfo = other._keyPropertyInfo;
        }

        /// <summary>
        /// Uses the selector when one was supplied; otherwise reads the key through the stored
        /// property via reflection.
        /// </summary>
        TKey GetKey(T item)
        {
            if (_keySelector == null)
            {
                return (TKey) _keyPropertyInfo.GetValue(item, null);
            }
            else
            {
                return _keySelector(item);
            }
        }

        new public T this[TKey key]
        {
            get => _items[key];
            set
            {
                AssertNotReadonly();
                T oldItem = _items[key];
                // Compares the keys of the stored item and the new item, not the indexer argument:
                // replacing an item whose key is "a" with one whose key is "b" throws, and a key
                // that is absent throws from the dictionary lookup first.
                if (!GetKey(oldItem).Equals(GetKey(value)))
                {
                    throw new ArgumentException("The key of the new and old item must not differ.");
                }
                _items[key] = value;
            }
        }

        public Dictionary<TKey, T>. ValueCollection Values => _items.Values;
        public Dictionary<TKey, T>.KeyCollection Keys => _items.Keys;

        public bool TryGetValue(TKey key, out T value)
        {
            return _items.TryGetValue(key, out value);
        }

        public void Add(T item)
        {
            AssertNotReadonly();
            TKey key = GetKey(item);
            // Dictionary.Add throws on a duplicate key, so adding a second item with an existing
            // key fails instead of replacing it.
            _items.Add(key, item);
        }

        /// <summary>
        /// Overwrites by key, so an item whose key is already present replaces the stored one.
        /// </summary>
        public void AddOrUpdate(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                _items[GetKey(item)] = item;
            }
        }

        public void AddOrUpdate(T item)
        {
            _items[GetKey(item)] = item;
        }

        public void Clear()
        {
            AssertNotReadonly();
            _items.Clear();
        }

        public bool Contains(T item)
        {
            // Membership is by key only: a different item that yields the same key counts as
            // contained.
            return _items.ContainsKey(GetKey(item));
        }

        public bool ContainsKey(TKey key)
        {
            return _items.ContainsKey(key);
        }

        public int Count => _items.Count;
        public bool IsReadOnly {get;private set;}
        public AssociativeList<TKey,T> AsReadonly()
        {
            return new AssociativeList<TKey, T>(this)
            {
                IsReadOnly = true
            };
        }

        public bool Remove(T item)
        {
            AssertNotReadonly();
            TKey key = GetKey(item);
            return _items.Remove(key);
        }

        public bool RemoveKey(TKey key)
        {
            AssertNotReadonly();
            return _items.Remove(key);
        }

        private void AssertNotReadonly()
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException("This collection is read only");
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.Values.GetEnumerator();
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _items.Values.CopyTo(array,arrayIndex);
        }

        /// <summary>
        /// Returns the backing dictionary itself, so changes made to it reach the list directly.
        /// </summary>
        public static implicit operator System.Collections.Generic.Dictionary<TKey,T>(AssociativeList<TKey,T> source)
        {
            return source._items;
        }
    }
}
