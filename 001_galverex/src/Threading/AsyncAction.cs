/*
 * Turns a synchronous or Task-returning delegate, with or without a cancellation token (and in the
 * generic class, one argument), into a single Func that runs it on the thread pool. Each run
 * checks the token, waits the configured delay, and checks the token again. It then calls the
 * delegate by reflection, either directly on the pool thread or blocking through
 * SynchronizationContext.Send, and finally awaits any Task the delegate returned. The public
 * constructors only choose the delegate shape; the private constructor builds the shared pipeline,
 * and InvokeAsync just calls it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace galverex.Threading
{
	/// <summary>
	/// An asynchronous action that can be started with the method <see cref="IAsyncAction.InvokeAsync"/>.
	/// </summary>
	public sealed class AsyncAction : IAsyncAction
	{
		/// <summary>
		/// Built once per instance; each InvokeAsync call starts a fresh run of it.
		/// </summary>
		public readonly Func<CancellationToken, Task> _asyncAction;

		public AsyncAction(Action action, SynchronizationContext synchronizationContext = null, int delayMilliseconds = 10)
			: this(action as Delegate, synchronizationContext, delayMilliseconds)
		{
		}

		public AsyncAction(Action<CancellationToken> action, SynchronizationContext synchronizationContext = null, int delayMilliseconds = 10)
			: this(action as Delegate, synchronizationContext, delayMilliseconds)
		{
		}

		public AsyncAction(Func<Task> asyncAction, SynchronizationContext synchronizationContext = null, int delayMilliseconds = 10)
			: this(asyncAction as Delegate, synchronizationContext, delayMilliseconds)
		{
		}

		public AsyncAction(Func<CancellationToken, Task> asyncAction, SynchronizationContext synchronizationContext = null, int delayMilliseconds = 10)
			: this(asyncAction as Delegate, synchronizationContext, delayMilliseconds)
		{
		}
		
		private AsyncAction(Delegate @delegate, SynchronizationContext synchronizationContext, int delayMilliseconds)
		{
			// Zero is allowed and skips the wait. A negative value is rejected here, at
			// construction, rather than at Task.Delay on every run.
			if (delayMilliseconds < 0)
				throw new ArgumentOutOfRangeException(nameof(delayMilliseconds), "Delay must not be negative.");
			
			// Because the token is passed to Task.Run, a token that is already cancelled yields a
			// canceled task without the body running.
			_asyncAction = cancellationToken => Task.Run(async () =>
			{
				cancellationToken.ThrowIfCancellationRequested();

				if (delayMilliseconds > 0)
					await Task.Delay(delayMilliseconds).ConfigureAwait(false);

				cancellationToken.ThrowIfCancellationRequested();

				Task task = null;
				if (synchronizationContext == null)
				{
					var target = @delegate.Target;
					var methodInfo = @delegate.Method;
					// A delegate with one parameter can only be the token-taking shape, so it
					// receives the token; a parameterless delegate gets null arguments.
					var parameters = methodInfo.GetParameters().Length == 1 ? new object[] { cancellationToken } : null;
					// Action shapes return null here, so only Task-returning delegates are awaited
					// below. Exceptions thrown during the call reach the task wrapped in a
					// TargetInvocationException by MethodInfo.Invoke.
					task = methodInfo.Invoke(target, parameters) as Task;
				}
				else
				{
					// Send blocks this pool thread until the delegate has run on the context, so
					// task is assigned before the next check.
					synchronizationContext.Send(_ =>
					{
						var target = @delegate.Target;
						var methodInfo = @delegate.Method;
						var parameters = methodInfo.GetParameters().Length == 1 ? new object[] { cancellationToken } : null;
						task = methodInfo.Invoke(target, parameters) as Task;
					}, null);
				}

				// A cancellation that arrives during the call ends the run here, before any
				// returned task is awaited.
				cancellationToken.ThrowIfCancellationRequested();

				if (task != null)
					await task.ConfigureAwait(false);
			}, cancellationToken);
		}

		public Task InvokeAsync(CancellationToken cancellationToken = default(CancellationToken))
		{
			return _asyncAction.Invoke(cancellationToken);
		}
	}

	/// <summary>
	/// An asynchronous action taking one argument that can be started with the method <see cref="IAsyncAction{T}.InvokeAsync"/>.
	/// </summary>
	public sealed class AsyncAction<T> : IAsyncAction<T>
	{
		public readonly Func<T, CancellationToken, Task> _asyncAction;

		public AsyncAction(Action<T> action, SynchronizationContext synchronizationContext = null, int delayMilliseconds = 10)
			: this(action as Delegate, synchronizationContext, delayMilliseconds)
		{
		}

		public AsyncAction(Action<T, CancellationToken> action, SynchronizationContext synchronizationContext = null, int delayMilliseconds = 10)
			: this(action as Delegate, synchronizationContext, delayMilliseconds)
		{
		}

		public AsyncAction(Func<T, Task> asyncAction, SynchronizationContext synchronizationContext = null, int delayMilliseconds = 10)
			: this(asyncAction as Delegate, synchronizationContext, delayMilliseconds)
		{
		}

		public AsyncAction(Func<T, CancellationToken, Task> asyncAction, SynchronizationContext synchronizationContext = null, int delayMilliseconds = 10)
			: this(asyncAction as Delegate, synchronizationContext, delayMilliseconds)
		{
		}

        private AsyncAction(Delegate @delegate, SynchronizationContext synchronizationContext, int delayMilliseconds)
		{
			if (delayMilliseconds < 0)
				throw new ArgumentOutOfRangeException(nameof(delayMilliseconds), "Delay must not be negative.");

			// StartNew passes the argument as its state object and returns a Task<Task>. Unwrap
			// gives the caller the inner task, which finishes when the async body does.
			_asyncAction = (argument, cancellationToken) => Task.Factory.StartNew(async arg =>
			{
				cancellationToken.ThrowIfCancellationRequested();

				if (delayMilliseconds > 0)
					await Task.Delay(delayMilliseconds).ConfigureAwait(false);

				cancellationToken.ThrowIfCancellationRequested();
				
				Task task = null;
				if (synchronizationContext == null)
				{
					Action<T> x = (T item) =>
					{
						var target = @delegate.Target;
						var methodInfo = @delegate.Method;
						// Two parameters means the item-and-token shape; otherwise only the item
						// is passed. For an Action<int> given 5, parameters is { 5 }.
						var parameters = methodInfo.GetParameters().Length == 2 ? new object[] { item, cancellationToken } : new object[] { item };
						task = methodInfo.Invoke(target, parameters) as Task;
					};
					x.Invoke((T)arg);
					
				}
				else
				{
					synchronizationContext.Send(_ =>
					{
						var target = @delegate.Target;
						var methodInfo = @delegate.Method;
						// The argument reaches the context as Send's state object and is cast back
						// to T here.
						var parameters = methodInfo.GetParameters().Length == 2 ? new object[] { (T)_, cancellationToken } : new object[] { (T)_ };
						task = methodInfo.Invoke(target, parameters) as Task;
					}, arg);
				}

				cancellationToken.ThrowIfCancellationRequested();

				if (task != null)
					await task.ConfigureAwait(false);
			}, argument, cancellationToken).Unwrap();
		}

		public Task InvokeAsync(T argument, CancellationToken cancellationToken = default(CancellationToken))
		{
			return _asyncAction.Invoke(argument, cancellationToken);
		}
	}
}
