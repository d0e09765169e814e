/*
 * Queues argument sets and runs a delegate on them from a pool of background worker threads. The
 * lock on the queue guards enqueueing, the suspension flag and the overflow setting. Workers wait
 * on that same monitor, dequeue one entry at a time, and run the delegate outside the lock while
 * timing it. A bounded queue either blocks producers, drops new entries, or lets workers skip the
 * oldest ones. Kill signals the workers and joins them, and Dispose calls it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace galverex.Collections
{
    public abstract class AsyncActionBufferBase<T> : Disposable where T:IEnumerable<object>
    {
        public enum BufferOverflowBehavior
        {
            IgnoreOldest,
            IgnoreNew,
            Wait
        }
        private readonly Delegate _func;
        private volatile bool _stopWorking;
        private bool _isSuspended;
        private readonly Queue<T> _buffer = new Queue<T>();
        private readonly List<Thread> _workerThread = new List<Thread>();
        private readonly ExecutionTimeProfiler _profiler = new ExecutionTimeProfiler(1024);
        /// <summary>
        /// Manual-reset event that starts signaled; workers pass through it only while the buffer
        /// is not suspended.
        /// </summary>
        private readonly EventWaitHandle _suspend = new EventWaitHandle(true, EventResetMode.ManualReset);
        /// <summary>
        /// A value of zero or less, such as the default -1, means the queue has no size limit.
        /// </summary>
        private readonly int _maxSize = -1;
        private BufferOverflowBehavior _ovfBehavior = BufferOverflowBehavior.Wait;
        protected AsyncActionBufferBase(Delegate func, int nbOfSimultaniousThreads = 1, int maxSize = -1)
        {
            _func = func ?? throw new ArgumentNullException("func");
            _maxSize = maxSize;

            for (int i = 0; i < nbOfSimultaniousThreads; i++)
            {
                _workerThread.Add(new Thread(RunThread) {IsBackground = true});
            }

            for (int i = 0; i < nbOfSimultaniousThreads; i++)
            {
                _workerThread[i].Start(i);
            }
        }

        public bool Suspended
        {
            get { return _isSuspended; }
            set
            {
                lock (_buffer)
                {
                    if (value)
                    {
                        _suspend.Reset();
                    }
                    else
                    {
                        _suspend.Set();
                    }
                    _isSuspended = value;
                }
            }
        }

        public BufferOverflowBehavior OverflowBehavior
        {
            get { return _ovfBehavior; }
            set
            {
                lock (_buffer)
                {
                    _ovfBehavior = value;
                }
            }
        }

        public ExecutionTimeProfiler.Statistic GetExecutionStatistic()
        {
            return _profiler.GetStatistic();
        }

        public void AddWorker(int count = 1)
        {
            lock (_workerThread)
            {
                for (int i = 0; i < count; ++i)
                {
                    var t = new Thread(RunThread) {IsBackground = true};
                    _workerThread.Add(t);
                    // The new worker's index is its position in the list, continuing after the
                    // existing workers.
                    t.Start(_workerThread.Count - 1);
                }
            }
        }

        protected void PushData(T item)
        {
            lock (_buffer)
            {
                if (_maxSize > 0)
                {
                    if (_ovfBehavior == BufferOverflowBehavior.Wait)
                    {
                        // Monitor.Wait releases the lock while blocked, and workers pulse after
                        // each dequeue, so the producer rechecks once space may be free.
                        while (_buffer.Count >= _maxSize)
                        {
                            Monitor.Wait(_buffer);
                        }
                    }
                    else if (_buffer.Count >= _maxSize && _ovfBehavior == BufferOverflowBehavior.IgnoreNew)
                    {
                        // IgnoreNew drops the incoming entry silently when the queue is full.
                        return;
                    }
                }
                // Under IgnoreOldest nothing is dropped here; the queue can grow past the maximum
                // until a worker trims it.
                _buffer.Enqueue(item);
                Monitor.PulseAll(_buffer);
            }
        }

        public int Count => _buffer.Count;
        public int NumberOfSimultaniousThreads => _workerThread.Count;


        [ThreadStatic]
        private static int _threadIndex = -1;
        public static int ThreadIndex => _threadIndex;
        public void Kill()
        {
            lock (_buffer)
            {
                // The flag is set under the lock and pulsed, so workers blocked in Monitor.Wait
                // wake and see it.
                _stopWorking = true;
                Monitor.PulseAll(_buffer);
            }

            lock (_workerThread)
            {
                // Join waits for each worker to finish the action it is running, if any.
                foreach (var thread in _workerThread)
                {
                    thread.Join();
                }
            }

            _profiler.Reset();
        }

        public void Clear()
        {
            lock (_buffer)
            {
                _buffer.Clear();
            }
        }

        private void RunThread(object threadIndex)
        {
            _threadIndex = (int)threadIndex;

            while (!_stopWorking)
            {
                T data;

                lock (_buffer)
                {
                    // Loops because a wake-up does not guarantee an entry; an empty queue with the
                    // stop flag set ends the thread.
                    while (_buffer.Count == 0)
                    {
                        Monitor.Wait(_buffer);
                        
                        if (_stopWorking)
                            return;
                    }

                    // Example: with a maximum of 3 and 5 queued entries, the two oldest are
                    // discarded and the third-oldest is processed, leaving 2 in the queue.
                    if (_ovfBehavior == BufferOverflowBehavior.IgnoreOldest && _maxSize > 0 && Count > _maxSize)
                    {
                        while (_buffer.Count > _maxSize)
                        {
                            data = _buffer.Dequeue();
                        }
                    }
                    
                    data = _buffer.Dequeue();
                    Monitor.PulseAll(_buffer);
                }
                
                // Suspension is checked after dequeuing, so a worker can hold one entry while the
                // buffer is suspended and runs it once resumed.
                _suspend.WaitOne();


                using (_profiler.CreateTimer())
                {
                    try
                    {
                        // The entry's elements become the delegate's arguments; a null entry gives
                        // no arguments.
                        _func.DynamicInvoke(data?.ToArray());
                    }
                    catch (Exception)
                    {
                        // An exception from the delegate ends this worker thread; the thread stays
                        // in the list and still counts in NumberOfSimultaniousThreads.
                        return;
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // On the finalizer path nothing more is done; stopping the workers and clearing the
            // queue happen only on explicit disposal.
            if (!disposing)
                return;

            Kill();
            _workerThread.Clear();
            _buffer.Clear();
        }
    }
}
