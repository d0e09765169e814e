using System;

namespace galverex.Events
{
    /// <summary>
    /// A data sample and the time stamp it was recorded at.
    /// </summary>
    public class TimedDataEventArgs<T, TData> : EventArgs
    {
        public TimedDataEventArgs(T time, TData data)
        {
            Time = time;
            Data = data;
        }

        public T Time { get; }

        public TData Data { get; }
    }
}
