/*
 * Keeps a fixed number of time-stamped values in two parallel arrays used as a ring, overwriting
 * the oldest entry once full. Push writes under a lock on the data array, evicts and returns the
 * oldest pair when full, and raises NewDataReceived. Peek(tStart) walks back from the newest slot
 * and returns, oldest first, the entries timed after tStart. Each Reader keeps its own time
 * cursor, so repeated ReadNew calls hand out only entries pushed since the last one it saw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using galverex.Events;

namespace galverex.Collections
{
    public class CircularTimeBuffer<T, TData> where T : IComparable
    {
        public sealed class Reader
        {
            private readonly object _syncRoot = new object();
            private T _currentElement;

            private CircularTimeBuffer<T, TData> _buffer;

            internal Reader(CircularTimeBuffer<T, TData> buffer)
            {
                _buffer = buffer;
            }

            /// <summary>
            /// Iterator: the lock is taken on the first MoveNext and held until enumeration ends or
            /// the enumerator is disposed. The cursor advances with each yielded element, so
            /// stopping early leaves later entries for the next call. The cursor starts at
            /// default(T), so the first call returns every entry with a later time.
            /// </summary>
            public IEnumerable<KeyValuePair<T, TData>> ReadNew()
            {
                lock (_syncRoot)
                {
                    foreach (var element in _buffer.Peek(_currentElement))
                    {
                        _currentElement = element.Key;
                        yield return element;
                    }
                }
            }

            public IEnumerable<TData> ReadNewData()
            {
                lock (_syncRoot)
                {
                    foreach (var element in _buffer.Peek(_currentElement))
                    {
                        _currentElement = element.Key;
                        yield return element.Value;
                    }
                }
            }

            public IEnumerable<KeyValuePair<T, TData>> Read(T from)
            {
                lock (_syncRoot)
                {
                    return _buffer.Peek(@from);
                }
            }

            public IEnumerable<TData> ReadData(T from)
            {
                lock (_syncRoot)
                {
                    return _buffer.Peek(@from).Select(kvp => kvp.Value);
                }
            }

            public KeyValuePair<T, TData> ReadLatest()
            {
                lock (_syncRoot)
                {
                    return _buffer.Peek();
                }
            }

            public TData ReadLatestData()
            {
                lock (_syncRoot)
                {
                    var data = _buffer.Peek();
                    return data.Value;
                }
            }

            public void Reset()
            {
                lock (_syncRoot)
                {
                    _currentElement = default;
                }
            }

            [Obsolete("Method was renamed to Peek", true)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public void Flush()
            {
                Peek();
            }

            /// <summary>
            /// Moves the cursor to the newest entry so the next ReadNew skips everything already
            /// buffered.
            /// </summary>
            public void Peek()
            {
                lock (_syncRoot)
                {
                    var latestElement = _buffer.Peek();
                    _currentElement = latestElement.Key;
                }
            }
        }

        /// <summary>
        /// _time and _data are parallel, so slot i holds one pair; _data is also the lock object
        /// for every buffer operation.
        /// </summary>
        private readonly T[] _time;
        private TData[] _data;
        
        /// <summary>
        /// _writeIndex is the next slot to write and _count the number of valid entries, at most
        /// the array length.
        /// </summary>
        private int _writeIndex;
        private int _count;

        public event EventHandler<TimedDataEventArgs<T, TData>> NewDataReceived;

        public virtual void OnNewDataReceived(T time, TData data)
        {
            NewDataReceived?.Invoke(this, new TimedDataEventArgs<T, TData>(time, data));
        }

        public Reader CreateReader()
        {
            return new Reader(this);
        }

        public int Count => _count;

        /// <summary>
        /// Only the counters are reset; old values stay in the arrays until overwritten.
        /// </summary>
        public void Clear()
        {
            lock (_data)
            {
                _count = 0;
                _writeIndex = 0;
            }
        }

        public CircularTimeBuffer(int size)
        {
            _data = new TData[size];
            _time = new T[size];
        }

        /// <summary>
        /// Returns the evicted oldest pair when the ring was full, otherwise null. Handlers run
        /// while the lock is still held, so another thread's Push or Peek waits until they return.
        /// </summary>
        protected KeyValuePair<T, TData>? WriteToBuffer(T t, TData data)
        {
            lock (_data)
            {
                KeyValuePair<T, TData>? oldestElement = null;
                if (_count == _data.Length)
                {
                    oldestElement = RemoveOldest();
                }

                _data[_writeIndex] = data;
                _time[_writeIndex] = t;

                _writeIndex = _writeIndex + 1 == _data.Length ? 0 : _writeIndex + 1;
                _count = Math.Min(_count + 1, _data.Length);

                OnNewDataReceived(t, data);
                
                return oldestElement;
            }
        }

        public virtual KeyValuePair<T, TData>? Push(T t, TData data)
        {
            return WriteToBuffer(t, data);
        }

        public KeyValuePair<T, TData> RemoveOldest()
        {
            lock (_data)
            {
                // The oldest slot is _count places behind the write index. Example: size 4,
                // _writeIndex 1 and _count 3 give -2, wrapped to 2, so slots 2, 3 and 0 hold the
                // entries from oldest to newest.
                var readIndex = _writeIndex - _count;
                if (readIndex < 0)
                {
                    readIndex += _data.Length;
                }

                var element = new KeyValuePair<T, TData>(_time[readIndex], _data[readIndex]);
                _time[readIndex] = default;
                _data[readIndex] = default;
                _count--;

                return element;
            }
        }

        public KeyValuePair<T, TData> Peek()
        {
            lock (_data)
            {
                var readIndex = _writeIndex - 1 < 0 ? _data.Length - 1 : _writeIndex - 1;
                return new KeyValuePair<T, TData>(_time[readIndex], _data[readIndex]);
            }
        }

        public IEnumerable<KeyValuePair<T, TData>> Peek(T tStart)
        {
            var groupeData = new Stack<KeyValuePair<T, TData>>();

            lock (_data)
            {
                // Stops at the first entry whose time is not after tStart or once all _count
                // entries are taken, so it relies on times rising in push order. Example: with
                // times 1, 2, 3, 4 and tStart 2, it pushes 4 then 3 and stops at 2.
                for (var readIndex = _writeIndex - 1 < 0
                    ? _data.Length - 1
                    : _writeIndex - 1;
                    _time[readIndex].CompareTo(tStart) > 0 && groupeData.Count < _count;)
                {
                    groupeData.Push(new KeyValuePair<T, TData>(_time[readIndex], _data[readIndex]));
                    readIndex = readIndex - 1 < 0
                        ? _data.Length - 1
                        : readIndex - 1;
                }
            }

            // A Stack enumerates the last-pushed item first, so the caller gets the oldest first:
            // 3 then 4 in the example above.
            return groupeData;
        }
    }
}
