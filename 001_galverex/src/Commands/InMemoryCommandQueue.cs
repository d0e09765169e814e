/*
 * An in-memory command queue: Push enqueues under a write lock, and ReceiveAsync polls the queue,
 * yielding commands one at a time until cancellation is requested.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace galverex.Commands
{
    public class InMemoryCommandQueue : ICommandQueue
    {
        private const int _readWaitLoopFrequency = 100;
        public async IAsyncEnumerable<ICommand> ReceiveAsync([EnumeratorCancellation] CancellationToken cancellationToken = new CancellationToken())
        {
            while (!cancellationToken.IsCancellationRequested) {
                // Checked without the lock as a cheap test, then again under it, since another
                // reader may have emptied the queue in between.
                if (_queue.Count > 0)
                {                
                    ICommand command = null;
                    _readerWriterLock.EnterWriteLock();
                    try
                    {
                        if (_queue.Count > 0)
                        {
                            // Dequeued under the lock, yielded after releasing it.
                            command = _queue.Dequeue();
                        }

                    }
                    finally
                    {
                        _readerWriterLock.ExitWriteLock();
                    }
                    // A null command pushed into the queue is dequeued but not yielded.
                    if (command != null) yield return command;
                }
                else
                {
                    // When the queue is empty, waits 100 ms between checks; the delay ignores the
                    // token, so cancellation can take up to that long to end the enumeration,
                    // which then finishes without throwing.
                    await Task.Delay(_readWaitLoopFrequency).ConfigureAwait(false);
                }
            }
        }
        
        private readonly ReaderWriterLockSlim _readerWriterLock = new ReaderWriterLockSlim();
        private readonly Queue<ICommand> _queue = new Queue<ICommand>();

        public void Push(ICommand command)
        {
            _readerWriterLock.EnterWriteLock();
            _queue.Enqueue(command);
            _readerWriterLock.ExitWriteLock();
        }
    }
}
