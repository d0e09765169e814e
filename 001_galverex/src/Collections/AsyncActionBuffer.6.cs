/*
 * Five-argument variant of the buffer. The optional worker count and maximum size go straight to
 * the base class, where a maximum of zero or less leaves the queue unbounded; Push wraps the five
 * values in one Tuple entry.
 */
using System;

namespace galverex.Collections
{
    public class AsyncActionBuffer<T1, T2, T3, T4, T5> : AsyncActionBufferBase<Tuple<T1, T2, T3, T4, T5>>
    {
        public AsyncActionBuffer(Action<T1, T2, T3, T4, T5> action) : base(action)
        {
        }

        public AsyncActionBuffer(Action<T1, T2, T3, T4, T5> action, int nbOfSimultaniousThreads) : base(action, nbOfSimultaniousThreads)
        {
        }

        public AsyncActionBuffer(Action<T1, T2, T3, T4, T5> action, int nbOfSimultaniousThreads, int maxSize) : base(action, nbOfSimultaniousThreads, maxSize)
        {
        }

        public void Push(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5)
        {
            PushData(new Tuple<T1, T2, T3, T4, T5>(item1, item2, item3, item4, item5));
        }
    }
}
