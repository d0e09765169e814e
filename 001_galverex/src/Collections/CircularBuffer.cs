using System;
using System.Collections;
using System.Collections.Generic;

namespace galverex.Collections
{
    /// <summary>
    /// Fixed-size ring buffer; writing to a full buffer overwrites the oldest item.
    /// Enumerates oldest first. Not thread-safe: callers lock.
    /// </summary>
    public class CircularBuffer<T> : IEnumerable<T>
    {
        private readonly T[] _items;
        private int _start;

        public CircularBuffer(int size)
        {
            if (size <= 0) throw new ArgumentOutOfRangeException(nameof(size));
            _items = new T[size];
        }

        public int Size => _items.Length;

        public int Count { get; private set; }

        public void Write(T item)
        {
            _items[(_start + Count) % Size] = item;
            if (Count < Size)
                Count++;
            else
                _start = (_start + 1) % Size;
        }

        public void Clear()
        {
            Array.Clear(_items, 0, Size);
            _start = 0;
            Count = 0;
        }

        /// <summary>
        /// Items from oldest to newest.
        /// </summary>
        public T[] ToArray()
        {
            var result = new T[Count];
            for (int i = 0; i < Count; i++)
                result[i] = _items[(_start + i) % Size];
            return result;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Ring buffer with queue naming: Enqueue overwrites the oldest item when full.
    /// </summary>
    public class SimpleCircularBuffer<T> : CircularBuffer<T>
    {
        public SimpleCircularBuffer(int capacity) : base(capacity)
        {
        }

        public void Enqueue(T item)
        {
            Write(item);
        }
    }
}
