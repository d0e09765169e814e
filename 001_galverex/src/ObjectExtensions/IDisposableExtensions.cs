/*
 * Runs a function on a disposable object and disposes the object in a finally block, so disposal
 * happens even when the function throws.
 */
using System;
using System.ComponentModel;

namespace galverex.ObjectExtensions {
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class IDisposableExtensions {
        public static TRes DoAndDispose<T, TRes>(this T obj, Func<T, TRes> fun) where T : IDisposable {
            try {
                return fun.Invoke(obj);
            }
            finally {
                obj.Dispose();
            }
        }
    }
}
