/*
 * Typed front end over the buffer for one-argument actions: each Push queues its argument as a
 * Tuple, which a worker later hands to the action as its argument.
 */
using System;

namespace galverex.Collections
{
    public class AsyncActionBuffer<T1> : AsyncActionBufferBase<Tuple<T1>>
    {
        public AsyncActionBuffer(Action<T1> action) : base(action)
        {
        }

        public AsyncActionBuffer(Action<T1> action, int nbOfSimultaniousThreads) : base(action, nbOfSimultaniousThreads)
        {
        }

        public AsyncActionBuffer(Action<T1> action, int nbOfSimultaniousThreads, int maxSize) : base(action, nbOfSimultaniousThreads, maxSize)
        {
        }

        public void Push(T1 item)
        {
            PushData(new Tuple<T1>(item));
        }
    }
}
