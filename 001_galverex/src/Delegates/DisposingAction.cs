/*
 * Runs the supplied action when disposed, so a using block can trigger cleanup. Each Dispose call
 * invokes the action again.
 */
using System;

namespace galverex.Delegates
{
    public readonly struct DisposingAction : IDisposable
    {
        private readonly Action _onDispose;

        public DisposingAction(Action onDispose)
        {
            _onDispose = onDispose ?? throw new ArgumentNullException(nameof(onDispose));
        }

        public void Dispose() => _onDispose();
    }
}
