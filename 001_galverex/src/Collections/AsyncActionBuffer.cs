/*
 * Buffer for parameterless actions: Push queues a null entry, and the worker turns null into a
 * null argument array, so the action is invoked with no arguments.
 */
using System;

namespace galverex.Collections
{
    public class AsyncActionBuffer : AsyncActionBufferBase<object[]>
    {
        public AsyncActionBuffer(Action action) : base(action)
        {
        }

        public AsyncActionBuffer(Action action, int nbOfSimultaniousThreads) : base(action, nbOfSimultaniousThreads)
        {
        }

        public AsyncActionBuffer(Action action, int nbOfSimultaniousThreads, int maxSize) : base(action, nbOfSimultaniousThreads, maxSize)
        {
        }
        
        public void Push()
        {
            PushData(null);
        }
    }
}
