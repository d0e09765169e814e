using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using galverex.Units;

namespace galverex.Threading
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public static class DelegateExtensions
	{
		/// <summary>
		/// With executeOnCapturedContext true the action runs on the caller's context after the
		/// delay. With false it runs on a pool thread.
		/// </summary>
		public static async Task ExecuteAsync(this Action action, int delay, bool executeOnCapturedContext = true)
		{
			await Task.Delay(delay).ConfigureAwait(executeOnCapturedContext);
			action.Invoke();
		}

		public static Task ExecuteAsync(this Action action, SynchronizationContext synchronizationContext)
		{
			return Task.Run(() =>
			{
				// Without a context the action runs directly on the pool thread. Otherwise Send
				// blocks that thread until the context has run it.
				if (synchronizationContext == null || synchronizationContext == SynchronizationContext.Current)
				{
					action.Invoke();
					return;
				}

				synchronizationContext.Send(_ => action.Invoke(), null);
			});
		}

		/// <summary>
		/// Executes the given function as many times as needed to stay near period.
		/// If iteration takes longer than period, it will be rescheduled immediately.
		/// </summary>
		/// <param name="fun">Function to be performed periodically. Can be interrupted by abortCallback().</param>
		/// <param name="abortCallback">Function that determines whether to abort periodic execution.</param>
		/// <param name="period">Desired time between repeatedly performing the action.</param>
		public static void DoPeriodic(this Action fun, Func<bool> abortCallback, Duration period)
		{
			DoPeriodic(i => { fun(); }, i => abortCallback(), period);
		}

		/// <summary>
		/// Executes the given function as many times as needed to stay near period.
		/// If iteration takes longer than period, it will be rescheduled immediately.
		/// </summary>
		/// <param name="action">Function to be performed periodically. Can be interrupted by abortCallback().</param>
		/// <param name="abortCallback">Function that takes the iteration number and determines whether to abort periodic execution</param>
		/// <param name="period">Desired time between repeatedly performing the action.</param>
		public static void DoPeriodic(this Action<int> action, Func<int, bool> abortCallback, Duration period)
		{
			int i = 0;
			var stopwatch = new Stopwatch();
			while (true)
			{
				stopwatch.Restart();
				action(i);
				// The action always runs at least once before abortCallback is asked. During the
				// wait the callback receives the next iteration number.
				if (abortCallback(i)) return;

				++i;
				stopwatch.Stop();
				// The Duration is taken as seconds here, matching TotalSeconds. A 1 s period and a
				// 0.3 s action leave 0.7 s to wait, and an action longer than the period leaves
				// none.
				var elapsed = Math.Max(0, (double)period - stopwatch.Elapsed.TotalSeconds);
				stopwatch.Restart();
				while (stopwatch.Elapsed.TotalSeconds < elapsed)
				{
					// Sleeps at most 100 ms at a time, so abortCallback is checked about ten times
					// a second while waiting.
					Thread.Sleep(Math.Min(100, (int)(1000 * Math.Max(0, elapsed - stopwatch.Elapsed.TotalSeconds))));
					if (abortCallback(i)) return;
				}
			}
		}

		public static async Task ExecuteAsync<T1>(this Action<T1> action, T1 param1, int delay, bool executeOnCapturedContext = true)
		{
			await Task.Delay(delay).ConfigureAwait(executeOnCapturedContext);
			action.Invoke(param1);
		}

		public static async Task ExecuteAsync<T1, T2>(this Action<T1, T2> action, T1 param1, T2 param2, int delay, bool executeOnCapturedContext = true)
		{
			await Task.Delay(delay).ConfigureAwait(executeOnCapturedContext);
			action.Invoke(param1, param2);
		}
	}
}
