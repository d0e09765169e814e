using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Threading;

namespace galverex.Events
{
    /// <summary>
    /// Encapsulates waiting for a certain event on a specified object/type.
    /// Create an EventWaiter to wait for an event of type T.
    /// This class waits for a specific type of event. Just create an eventwaiter for
    /// each type of event you want to wait on.
    /// EventWaiter will wait for the first instance of the requested event raised on
    /// the specified object. If you want to wait again, you'll need to make a new
    /// EventWaiter.
    /// </summary>
    public class EventWaiter<T> : IDisposable where T : EventArgs
    {
        /// <summary>
        /// Manual reset keeps the handle signalled after the first raise, so every Join returns at
        /// once until Reset is called.
        /// </summary>
        private EventWaitHandle _waitHandle
            = new EventWaitHandle(false, EventResetMode.ManualReset);

        private object _obj;
        private T _eventArgs;
        private bool _isDisposed;
        private Delegate _eventDelegate;
        private EventInfo _eventInfo;
        private readonly object _sync = new object();

        public EventWaiter(object obj, string eventName)
        {
            _obj = obj;
            EventName = eventName;

            Type type = obj.GetType();
            _eventInfo = type.GetEvent(eventName);
            // GetEvent finds only public events, hence the hint in the message.
            if (_eventInfo == null)
                throw new ArgumentException(
                    $"Couldn't find event {eventName} in object of type {type.Name}. " +
                    "Make sure the event is public (not internal)", nameof(eventName));

            // Binds onEventFired by name to this instance; the event's handler type must accept
            // (object, T), or CreateDelegate throws here before anything is attached.
            _eventDelegate = Delegate.CreateDelegate(_eventInfo.EventHandlerType,
                this, nameof(onEventFired));
            _eventInfo.AddEventHandler(_obj, _eventDelegate);
        }

        ~EventWaiter() => Dispose(false);

        protected virtual void onEventFired(object sender, T e)
        {
            // The args are stored before Set so a woken waiter reads this raise's data.
            lock (_sync)
            {
                _eventArgs = e;
                _waitHandle.Set();
            }
        }

        public string EventName { get; }

        public void Reset()
        {
            _eventArgs = null;
            _waitHandle.Reset();
        }

        /// <summary>
        /// Clears the handle only if no newer raise has replaced the checked args since, so the
        /// next Join blocks until a raise the predicate has not seen.
        /// </summary>
        private void ResetUnlessRaisedAgain(T checkedArgs)
        {
            lock (_sync)
            {
                if (ReferenceEquals(_eventArgs, checkedArgs))
                    Reset();
            }
        }

        public T WaitForCondition(Func<T, bool> predicate)
        {
            T args;
            while (!predicate(args = Join()))
            {
                ResetUnlessRaisedAgain(args);
            }
            return args;
        }

        public T WaitForCondition(Func<T,bool>predicate, int millisecondsTimeout)
        {
            var timer = new System.Diagnostics.Stopwatch();
            timer.Start();

            // The timeout applies to each single wait, and the stopwatch is checked only after a
            // wait returns. With a 1000 ms timeout and a failing raise at 900 ms, the next wait
            // may last until about 1900 ms.
            T args;
            while (!predicate(args = Join(millisecondsTimeout)))
            {
                if (timer.ElapsedMilliseconds > millisecondsTimeout)
                    throw new TimeoutException();

                ResetUnlessRaisedAgain(args);
            }
            return args;
        }

        public T Join()
        {
            _waitHandle.WaitOne();
            return _eventArgs;
        }

        public T Join(int millisecondsTimeout)
        {
            if (_waitHandle.WaitOne(millisecondsTimeout))
                return _eventArgs;
            else
                throw new TimeoutException();
        }

        public T Join(TimeSpan timeout)
        {
            if (_waitHandle.WaitOne(timeout))
                return _eventArgs;
            else
                throw new TimeoutException();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                // The finalizer path skips this, so without Dispose the handler stays attached to
                // the source object.
                if (disposing)
                {
                    if (_waitHandle != null)
                        _waitHandle.Dispose();
                    _waitHandle = null;
                    if (_eventInfo != null)
                        _eventInfo.RemoveEventHandler(_obj, _eventDelegate);
                    _eventInfo = null;
                }
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
