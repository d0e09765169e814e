/*
 * Two-argument variant of the buffer: Push queues both values together as one Tuple entry, in the
 * order Push is called, so a worker always invokes the action with a matching pair.
 */
using System;

namespace galverex.Collections
{
    public class AsyncActionBuffer<T1, T2> : AsyncActionBufferBase<Tuple<T1, T2>>
    {
        public AsyncActionBuffer(Action<T1, T2> action) : base(action)
        {
        }

        public AsyncActionBuffer(Action<T1, T2> action, int nbOfSimultaniousThreads) : base(action, nbOfSimultaniousThreads)
        {
        }

        public AsyncActionBuffer(Action<T1, T2> action, int nbOfSimultaniousThreads, int maxSize) : base(action, nbOfSimultaniousThreads, maxSize)
        {
        }

        public void Push(T1 item1, T2 item2)
        {
            PushData(new Tuple<T1, T2>(item1, item2));
        }
    }
}
