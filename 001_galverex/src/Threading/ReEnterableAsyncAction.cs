using System;
using System.Threading;
using System.Threading.Tasks;

namespace galverex.Threading
{
	/// <summary>
	/// An asynchronous action that can be started with the method <see cref="IAsyncAction.InvokeAsync"/>.
	/// </summary>
	public sealed class ReEnterableAsyncAction : IAsyncAction
	{
		private readonly Timer _timer;
		private readonly Action _action;
		private readonly SynchronizationContext _synchronizationContext;
		private readonly int _delayMilliseconds;
		/// <summary>
		/// Every caller between two run starts shares this source; each run takes it and leaves a new one.
		/// </summary>
		private TaskCompletionSource<object> _taskCompletionSource = new TaskCompletionSource<object>();

		public ReEnterableAsyncAction(Action action, SynchronizationContext synchronizationContext = null, int delayMilliseconds = 10)
		{
			if (delayMilliseconds < 0)
				throw new ArgumentOutOfRangeException(nameof(delayMilliseconds), "Delay must not be negative.");

			_timer = new Timer(Run);
			_action = action;
			_synchronizationContext = synchronizationContext;
			_delayMilliseconds = delayMilliseconds;
		}

		public Task InvokeAsync(CancellationToken cancellationToken = default)
		{
			Task task;

			lock (_timer)
			{
				// Each call restarts the one-shot timer. Calls arriving within the delay push the
				// run back and end in one execution whose task they all share.
				_timer.Change(_delayMilliseconds, Timeout.Infinite);

				// Cancelling the token cancels the shared task for every waiting caller.
				// The timer still fires and the action still runs.
				var tcs = _taskCompletionSource;
				cancellationToken.Register(() => tcs.TrySetCanceled());

				task = _taskCompletionSource.Task;
			}
			return task;
		}

		private void Run(object state)
		{
			Exception exception = null;
			TaskCompletionSource<object> taskCompletionSource;

			// Callers from here on get a new source, completed by the next run, since this run
			// began before their call.
			lock (_timer)
			{
				taskCompletionSource = _taskCompletionSource;
				_taskCompletionSource = new TaskCompletionSource<object>();
			}

			try
			{
				// Exceptions are captured into the task rather than escaping on the timer thread.
				if (_synchronizationContext == null || _synchronizationContext == SynchronizationContext.Current)
				{
					_action.Invoke();
				}
				else
				{
					_synchronizationContext.Send(_ => _action.Invoke(), null);
				}
			}
			catch (Exception e)
			{
				exception = e;
			}

			if (exception == null)
				taskCompletionSource.TrySetResult(null);
			else
				taskCompletionSource.TrySetException(exception);
		}
	}
}
