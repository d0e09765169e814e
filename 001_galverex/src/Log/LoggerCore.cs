/*
 * Process-wide hub that fans log items out to bookmarks and writers. Push hands each item to every
 * bookmark at once. While writers exist and no close is under way, Push also queues the item on an
 * asynchronous buffer whose callback, Write, folds consecutive equal items into one held entry.
 * The held entry reaches the writers when a different item arrives, when merging has covered ten
 * timeouts, or when the timer fires after one timeout with no new item. Close waits for the queue,
 * flushes the held entry and closes the writers. _mutex serializes Write and the timer callback
 * around _oldLog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using galverex.Collections;

namespace galverex.Log
{
    internal class LoggerCore
    {
        public static LoggerCore Instance { get; } = new LoggerCore();

        private readonly AsyncActionBuffer<LogItem> _writerActionBuffer;

        public List<galverex.Log.Writer.LogItemWriter> LogItemWriter { get; } = new List<galverex.Log.Writer.LogItemWriter>();


        private readonly object _mutex = new object();

        private readonly List<BookMark> _bookMarks = new List<BookMark>();

        private static readonly Dictionary<Assembly, LogLevel> _individualAssemblyLogLevels = new Dictionary<Assembly, LogLevel>();

        /// <summary>
        /// In milliseconds: how long a held item waits for a repeat, and, times ten, the longest
        /// span one merged entry may cover.
        /// </summary>
        private volatile int _logMessageAggregationTimeout = 1000;

        /// <summary>
        /// The entry waiting for possible repeats; it is only read or replaced under _mutex.
        /// </summary>
        private LogItem _oldLog;

        private Timer _aggregationTimoutTimer;

        private bool _isClosing;

        // Items pushed to the buffer that Write has not taken yet, the one being handed over included.
        private int _pendingItems;

        private LoggerCore()
        {
            _aggregationTimoutTimer = new Timer(AggregationTimoutTimerHandler);
            // Constructed disarmed; Write arms it once an item is held.
            _aggregationTimoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
            _writerActionBuffer = new AsyncActionBuffer<LogItem>(Write, 1);
        }

        public int LogMessageAggregationTimeout
        {
        
            get
            {
                return this._logMessageAggregationTimeout;
            }
            set
            {
                this._logMessageAggregationTimeout = value;
            }
        }

        public void Open()
        {
            var openingErrors = new TupleList<galverex.Log.Writer.LogItemWriter, Exception>();

            this._isClosing = false;
            // A writer whose Open throws is disabled but stays in the list, so WriteLogItem skips
            // it.
            foreach (var liw in LogItemWriter)
            {
                try
                {
                    liw.Open();
                }
                catch (Exception ex)
                {
                    liw.Enabled = false;
                    openingErrors.Add(liw, ex);
                }
            }

            var logger = new Logger(nameof(LoggerCore));
            // Errors are reported only after every writer has had its chance to open, through a
            // new Logger.
            foreach (var openingError in openingErrors)
            {
                logger.Error(openingError.Value2, $"Faied to open {openingError.Value1}", LogItemCategory.PROGRAMMER);
            }

        }

        public void Close()
        {
            this._isClosing = true;
            var s = Stopwatch.StartNew();
            // Waits at most about four seconds for the buffer to hand its queued items to Write;
            // anything still queued afterwards is discarded by Clear.
            while (this._pendingItems > 0 && s.ElapsedMilliseconds < 4000 ) // MaxWaiting = 4 sec
            {
                Thread.Sleep(100);
            }

            // An item still held for merging in _oldLog is flushed before the writers close.
            this._writerActionBuffer.Clear();
            this._pendingItems = 0;
            AggregationTimoutTimerHandler(null);
            foreach (var liw in LogItemWriter)
            {
                liw.Close();
            }
        }

        public void Push(LogItem li)
        {
            lock (this._bookMarks)
            {
                // Bookmarks receive every item before aggregation, so repeats reach them unmerged,
                // and they receive items even with no writers or during Close.
                foreach (var bm in this._bookMarks)
                {
                    bm.Push(li);
                }
            }

            if (!this._isClosing && LogItemWriter.Count > 0)
            {
                // Counted before the push so that Close never sees zero while an item is still on
                // its way to Write.
                Interlocked.Increment(ref this._pendingItems);
                this._writerActionBuffer.Push(li);
            }
        }

        public Dictionary<System.Reflection.Assembly, LogLevel> AssemblyLogLevels => _individualAssemblyLogLevels;

        private void Write(LogItem li)
        {
            lock (_mutex)
            {
                Interlocked.Decrement(ref _pendingItems);
                if (_oldLog == null)
                {
                    _oldLog = li;
                    _aggregationTimoutTimer.Change(_logMessageAggregationTimeout, Timeout.Infinite);
                }
                else if (_oldLog.TryMergeLogItem(li) && (_oldLog.RepeatedTimeSpan < TimeSpan.FromMilliseconds(_logMessageAggregationTimeout * 10)))
                {
                    _aggregationTimoutTimer.Change(_logMessageAggregationTimeout, Timeout.Infinite);
                }
                else
                {
                    _aggregationTimoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    WriteLogItem(_oldLog);
                    _oldLog = li;
                    _aggregationTimoutTimer.Change(_logMessageAggregationTimeout, Timeout.Infinite);
                }
            }
        }


        private void WriteLogItem(LogItem li)
        {
            // Writers run in parallel, so a writer may be called from any pool thread. Items below
            // a writer's own level, and writers that are disabled or not ready, are skipped.
            Parallel.ForEach(LogItemWriter, liw =>
            {
                if (liw.Enabled && li.LogLevel >= liw.LogLevel)
                {
                    try
                    {
                        if (liw.IsReady)
                            liw.Write(li);
                    }
                    catch (System.Exception ex)
                    {
                        // A writer that throws once stays switched off unless something sets
                        // Enabled again, and the failure is reported through a new Logger.
                        liw.Enabled = false;
                        var l = new Logger(nameof(LoggerCore));
                        l.Error(Utilities.GetMessageObjectString(new ExceptionMessageObject(ex, $"Failed to write Log with:{liw.GetType().Name}"), true), LogItemCategory.PROGRAMMER);
                    }
                }
            });
        }


        /// <summary>
        /// Runs on a pool thread when the aggregation timer expires, and directly from Close with a
        /// null argument; either way it writes and releases whatever item is held.
        /// </summary>
        private void AggregationTimoutTimerHandler(object obj)
        {
            lock (_mutex)
            {
                if (_oldLog != null)
                {
                    WriteLogItem(_oldLog);
                    _oldLog = null;
                }
            }
        }

        public BookMark CreateBookmark(string name, int maxSize, LogLevel logLevel)
        {
            var bm = new BookMark(name, maxSize, logLevel);
            // Closing the bookmark removes it from the list, so it stops receiving items.
            bm.Closed += OnBookmarkClosed;

            lock (_bookMarks)
            {
                _bookMarks.Add(bm);
            }

            return bm;
        }

        private void OnBookmarkClosed(object sender, EventArgs e)
        {
            lock (_bookMarks)
            {
                _bookMarks.Remove((BookMark)sender);
            }
        }

    }
}
