/*
 * Collects log items pushed to it while it is open, keeping only those at or above its own
 * LogLevel and at most maxSize of them by dropping the oldest. Close marks it closed, which stops
 * further collection and raises Closed; the items can be enumerated only after that.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace galverex.Log
{
    public class BookMark : IEnumerable<LogItem>
    {
        private string _name;
        private DateTime _creationTime;
        private int _maxSize = int.MaxValue;
        private Queue<LogItem> _logItems;
        private LogLevel _logLevel;
        internal event EventHandler Closed;
        private volatile bool _isClosed;

        internal BookMark(string name, int maxSize, LogLevel logLevel)
        {
            _name = name;
            _creationTime = DateTime.Now;
            // Zero or a negative maxSize means no cap.
            if (maxSize <= 0)
                maxSize = int.MaxValue;
            _maxSize = maxSize;
            _logItems = new Queue<LogItem>();
            _logLevel = logLevel;
        }

        public string Name { get { return _name; } }
        public DateTime CreationTime { get { return _creationTime; } }
        public int Count { get { return _logItems.Count; } }
        internal void Push(LogItem item)
        {
            if (!_isClosed && item.LogLevel >= _logLevel)
            {
                _logItems.Enqueue(item);
                // Example: with maxSize 3, a fourth accepted item is enqueued and then the oldest
                // is dequeued, leaving the last three.
                if (_logItems.Count > _maxSize)
                    _logItems.Dequeue();
            }
        }

        public void Close()
        {
            _isClosed = true;
            OnClosed(this, EventArgs.Empty);
        }

        protected virtual void OnClosed(object sender, EventArgs args)
        {
            Closed?.Invoke(sender, args);
        }

        public IEnumerator<LogItem> GetEnumerator()
        {
            // Enumerating an open bookmark throws, so readers such as Logger.LogBookMark must call
            // Close first.
            if (!_isClosed)
                throw new MethodAccessException("Bookmark must be closed before you can access its members");
            return _logItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        
    }
}
