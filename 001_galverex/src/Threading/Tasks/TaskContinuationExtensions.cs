/*
 * Adds continuation helpers that build a new task whose outcome follows the source task: a
 * canceled source cancels it, a faulted source faults it with the exception passed through
 * Extract, and otherwise the continuation's result or exception completes it. Each Then creates a
 * TaskCompletionSource, attaches one ContinueWith to the source, and returns the completion
 * source's task. Finally instead attaches a side action and hands back the original task. The
 * overloads that take task-returning continuations chain a second ContinueWith onto the task that
 * the continuation returns.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using galverex.Exceptions;

namespace galverex.Threading.Tasks
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DebuggerStepThrough]
    public static class TaskContinuationExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static TTask Finally<TTask>(this TTask task, Action @finally)
            where TTask : Task
        {
            // Runs whatever the outcome; the continuation task is discarded and the original task
            // is returned, so the caller still observes the original result or exception.
            task.ContinueWith(_ =>
                              {
                                  @finally();
                                  return;
                              });

            return task;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Task<TNewResult> Then<TTask, TNewResult>(this TTask task, Func<TTask, TNewResult> continuation)
            where TTask : Task
        {
            var result = new TaskCompletionSource<TNewResult>();

            task.ContinueWith(t =>
            {
                if (t.IsCanceled)
                {
                    result.TrySetCanceled();
                    return;
                }

                if (t.IsFaulted)
                {
                    result.TrySetException(t.Exception.Extract());
                    return;
                }

                try
                {
                    // The continuation receives the already completed source task, so reading its
                    // Result there does not block; an exception it throws faults the returned
                    // task.
                    result.TrySetResult(continuation((TTask)t));
                }
                catch (Exception e)
                {
                    result.TrySetException(e);
                }
                return;
            });

            return result.Task;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Task<TResult> Then<TResult>(this Task<TResult> task, Action<Task<TResult>> continuation)
        {
            // Runs a side action after a successful task and then passes the original result
            // through, unless the action throws.
            var result = new TaskCompletionSource<TResult>();

            task.ContinueWith(t =>
            {
                if (t.IsCanceled)
                {
                    result.TrySetCanceled();
                    return;
                }

                if (t.IsFaulted)
                {
                    result.TrySetException(t.Exception.Extract());
                    return;
                }

                try
                {
                    continuation(t);
                    result.TrySetResult(t.Result);
                }
                catch (Exception e)
                {
                    result.TrySetException(e);
                }
                return;
            });

            return result.Task;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Task Then<TTask>(this TTask task, Func<TTask, Task> continuation)
            where TTask : Task
        {
            // TaskCompletionSource has no result-less form, so an object-typed one is used; its
            // task is returned as a plain Task and completed with default, which is null.
            var result = new TaskCompletionSource<object>();

            task.ContinueWith(t=>
            {
                if (t.IsCanceled)
                {
                    result.TrySetCanceled();
                    return;
                }

                if (t.IsFaulted)
                {
                    result.TrySetException(t.Exception.Extract());
                    return;
                }

                Task task1 = null;
                try
                {
                    task1 = continuation((TTask)t);
                }
                catch(Exception e)
                {
                    result.TrySetException(e);
                }
                // If the continuation threw, task1 stays null and the returned task is already
                // faulted, so no second continuation is attached.
                task1?.ContinueWith(t2=>
                                    {
                                        // For the inner task the fault check comes before the
                                        // cancel check; either way the returned task mirrors how
                                        // the inner task ended.
                                        if (t2.IsFaulted)
                                        {
                                            result.TrySetException(t2.Exception.Extract());
                                            return;
                                        }

                                        if (t2.IsCanceled)
                                        {
                                            result.TrySetCanceled();
                                            return;
                                        }

                                        result.TrySetResult(default);
                                    });
            });

            return result.Task;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Task<TNewResult> Then<TTask, TNewResult>(this TTask task, Func<TTask, Task<TNewResult>> continuation)
            where TTask : Task
        {
            // Same flow as the overload above, except that the inner task's Result becomes the
            // returned task's result once it succeeds.
            var result = new TaskCompletionSource<TNewResult>();

            task.ContinueWith(t =>
            {
                if (t.IsCanceled)
                {
                    result.TrySetCanceled();
                    return;
                }

                if (t.IsFaulted)
                {
                    result.TrySetException(t.Exception.Extract());
                    return;
                }

                Task<TNewResult> task1 = null;
                try
                {
                    task1 = continuation((TTask)t);
                }
                catch (Exception e)
                {
                    result.TrySetException(e);
                }
                task1?.ContinueWith(t2 =>
                {
                    if (t2.IsFaulted)
                    {
                        result.TrySetException(t2.Exception.Extract());
                        return;
                    }

                    if (t2.IsCanceled)
                    {
                        result.TrySetCanceled();
                        return;
                    }

                    // The inner task has completed at this point, so reading Result does not
                    // block.
                    result.TrySetResult(t2.Result);
                });
            });

            return result.Task;
        }

    }
}
