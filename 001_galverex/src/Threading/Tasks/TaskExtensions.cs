/*
 * Wraps a task so that it fails with a TimeoutException if it does not finish within a given time.
 * All four WithTimeout overloads funnel into SetTimeout, which races the task against a Task.Delay
 * and completes a new task from whichever finishes first. The overloads differ only in how the
 * result is read and whether a CancellationTokenSource is canceled on timeout.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Threading;
using galverex.Exceptions;
using System.Diagnostics;

namespace galverex.Threading.Tasks
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DebuggerStepThrough]
    public static class TaskExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Task WithTimeout(this Task task, TimeSpan timeout, CancellationToken cancellationToken = default)
        {
            return task.SetTimeout<Task, object>(() => null, timeout, null,cancellationToken);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Task<T> WithTimeout<T>(this Task<T> task, TimeSpan timeout, CancellationToken cancellationToken = default)
        {
            return task.SetTimeout(() => task.Result, timeout,null, cancellationToken);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Task WithTimeout(this Task task, TimeSpan timeout, CancellationTokenSource cancellation)
        {
            // The source's token also cancels the delay, and the source itself is canceled when
            // the timeout fires, so work watching that token sees the timeout as a cancellation.
            return task.SetTimeout<Task, object>(() => null, timeout, cancellation, cancellation.Token);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Task<T> WithTimeout<T>(this Task<T> task, TimeSpan timeout, CancellationTokenSource cancellation)
        {
            return task.SetTimeout(() => task.Result, timeout, cancellation, cancellation.Token);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static TTask SetTimeout<TTask, TResult>(this TTask task, Func<TResult> getResult, TimeSpan timeout, CancellationTokenSource cancellation, CancellationToken cancellationToken)
            where TTask : Task
        {
            // A task that has already finished, whatever its outcome, is returned as is and no
            // timer is started.
            if (task.IsCompleted)
            {
                return task;
            }

            var result = new TaskCompletionSource<TResult>();

            var timerTask = Task.Delay(timeout, cancellationToken);

            Task.WhenAny(task, timerTask).ContinueWith(_ =>
                    {
                        // A canceled token ends the delay early, so cancellation is checked first
                        // and wins over both the task's outcome and the timeout.
                        if (cancellationToken.IsCancellationRequested || task.IsCanceled)
                        {
                            result.TrySetCanceled();
                            return;
                        }

                        if (task.IsFaulted)
                        {
                            result.TrySetException(task.Exception.Extract());
                            return;
                        }

                        // Canceled and faulted tasks also count as completed, which is why they
                        // are handled above; reaching this point means the task ran to completion,
                        // and getResult reads its result without blocking.
                        if (task.IsCompleted)
                        {
                            result.TrySetResult(getResult());
                            return;
                        }
                                                
                        result.TrySetException(new TimeoutException($"Task did not complete within specified duration {timeout}."));
                        cancellation?.Cancel();
                        return;
                    });

            // For Task the completion source's Task<object> casts to TTask, and for Task<T>
            // TResult is T, so that cast succeeds as well.
            return (result.Task as TTask) ?? throw new NotImplementedException($"Task {result.Task.GetType()} is not assignable to type {typeof(TTask)}");
        }

    }
}
