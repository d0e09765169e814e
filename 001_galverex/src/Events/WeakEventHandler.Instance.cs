using System;
using System.Threading;

namespace galverex.Events
{
    /// <summary>
    /// Handle returned by WeakEventHandler&lt;TEventArgs&gt;.Register: holds the listener weakly and
    /// detaches the forwarding handler from the source on Deregister or Dispose.
    /// </summary>
    public class WeakEventHandler : IDisposable
    {
        internal readonly WeakReference _listeningReference;
        internal Action _deregisterCode;

        public WeakEventHandler(object listener)
        {
            _listeningReference = new WeakReference(listener);
        }

        internal static void VerifyDelegate(Delegate d, string paramName)
        {
            if (d == null)
            {
                throw new ArgumentNullException(paramName);
            }
        }

        /// <summary>
        /// Detaches from the event source; later calls do nothing.
        /// </summary>
        public void Deregister()
        {
            Interlocked.Exchange(ref _deregisterCode, null)?.Invoke();
        }

        public void Dispose()
        {
            Deregister();
        }
    }
}
