#region Using

using System;

#endregion

namespace galverex.IO.Stream
{
    /// <summary>
    /// Generic object containing store for a single instance of any type
    /// </summary>
    public class SingelObjectEventArgs<T> : EventArgs
    {
        public SingelObjectEventArgs(T obj)
        {
            Value = obj;
        }

        /// <summary>
        /// Read-only; set once by the constructor.
        /// </summary>
        public T Value { get; }
    }
}
