#pragma warning disable 1574

using System.Diagnostics;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System;
using galverex.Collections;
using galverex.Units;
using JetBrains.Annotations;

namespace galverex
{
	/// <summary>
	/// Measures and maintains statistics about an operations execution time.
	/// </summary>
	/// <remarks>Start,Pause and Stop methods are thread safe. GetStatistic method
	/// should be called outside measured threads.</remarks>
	/// <example>
	/// var timer = new ExecutionTimeProfiler();
	/// 
	/// timer.Start();
	/// Thread.Sleep(500);
	/// timer.Stop();
	/// 
	/// timer.Start();
	/// Thread.Sleep(700);
	/// timer.Stop();
	/// 
	/// var statistic = timer.GetStatistic();
	/// Console.Write(statistic.ToString());
	/// </example>
	public class ExecutionTimeProfiler
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ExecutionTimeProfiler"/> class.
		/// </summary>
		/// <param name="bufferSize">the size of internal buffer used to store measurement statistic.</param>
		public ExecutionTimeProfiler(int bufferSize = 1024)
		{
			// Only the most recent bufferSize samples feed the statistics; _totalCount keeps
			// counting past that.
			_buffer = new CircularBuffer<float>(bufferSize);
		}

		/// <summary>
		/// Starts or resumes the measurement.
		/// </summary>
		/// <exception cref="InvalidOperationException">Start can only called
		/// if the internal stopwatch is stopped or is in paused state.</exception>
		public void Start()
		{
			// State is kept per managed thread id, so each thread runs its own independent
			// measurement.
			var tid = Thread.CurrentThread.ManagedThreadId;
			lock (_mutex)
			{
				// The first Start on a thread registers it as stopped so that the branch below
				// restarts from zero.
				if (!_state.ContainsKey(tid))
				{
					_state.Add(tid, ExecutionTimeStatisticState.STOPPED);
					_sw.Add(tid, new Stopwatch());
				}
					
				var state = _state[tid];
				var sw = _sw[tid];

				// Stopped restarts the elapsed time from zero, while paused resumes and keeps the
				// accumulated time.
				if (state == ExecutionTimeStatisticState.STOPPED)
					sw.Restart();
				else if (state == ExecutionTimeStatisticState.PAUSED)
					sw.Start();
				else if (state == ExecutionTimeStatisticState.RUNNING)
					throw new InvalidOperationException("Unable to start because already running");
				else
					throw new InvalidOperationException("Unknown state");

				_state[tid] = ExecutionTimeStatisticState.RUNNING;
			}
		}

		/// <summary>
		/// Pauses the measurement.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">
		/// Pause can only called if the internal stopwatch is in running state to 
		/// perform pausing of measurement, otherwise an <see cref="InvalidOperationException"/> will be thrown.
		/// </exception>
		public void Pause()
		{
			var tid = Thread.CurrentThread.ManagedThreadId;
			lock (_mutex)
			{
				// A thread that never called Start has no entry and is rejected here.
				if (!_state.ContainsKey(tid))
					throw new InvalidOperationException("Time measurement is not running. Pause is not allowed.");

				var state = _state[tid];
				var sw = _sw[tid];

				if (state == ExecutionTimeStatisticState.RUNNING)
					sw.Stop();
				else
					throw new InvalidOperationException("Time measurement is not running. Pause is not allowed.");

				_state[tid] = ExecutionTimeStatisticState.PAUSED;
			}
		}

		/// <summary>
		/// Aborts the measurement.
		/// </summary>
		/// <remarks>
		/// If the internal stopwatch is in running or in paused state, this abort the measurement.
		/// Otherwise nothing happens.
		/// </remarks>
		public void Abort()
		{
			var tid = Thread.CurrentThread.ManagedThreadId;
			lock (_mutex)
			{
				// Abort records no sample; it only stops the measurement and marks the thread as
				// stopped.
				if (!_state.ContainsKey(tid)) return;
				var state = _state[tid];
				var sw = _sw[tid];

				if (state == ExecutionTimeStatisticState.RUNNING ||
				    state == ExecutionTimeStatisticState.PAUSED)
					sw.Stop();
				else
					return;

				_state[tid] = ExecutionTimeStatisticState.STOPPED;
			}
		}

		/// <summary>
		/// Stops the measurement. 
		/// </summary>
		/// <exception cref="InvalidOperationException"><see cref="Stop"/> can only called
		/// if the internal stopwatch is in running state to perform stopping and time
		/// calculation, otherwise an <see cref="InvalidOperationException"/> will be
		/// thrown.
		/// </exception>
		/// <remarks>
		/// If the internal stopwatch is running, this calculates the elapsed time 
		/// in trigger and updates internal buffer.
		/// </remarks>
		public void Stop()
		{
			var tid = Thread.CurrentThread.ManagedThreadId;
			Stopwatch sw;

			// The state change runs under _mutex and the sample write under the buffer lock, so
			// the two locks are never held together.
			lock (_mutex)
			{
				if (!_state.ContainsKey(tid))
					throw new InvalidOperationException("Time measurement is not running. Stop is not allowed.");

				var state = _state[tid];
				sw = _sw[tid];

				if (state == ExecutionTimeStatisticState.RUNNING ||
				    state == ExecutionTimeStatisticState.PAUSED)
					sw.Stop();
				else
					throw new InvalidOperationException("Time measurement already stopped");

				_state[tid] = ExecutionTimeStatisticState.STOPPED;
			}

			lock (_buffer)
			{
				// Samples are stored as seconds in a float; Stop while paused records only the
				// time before the pause.
				_buffer.Write((float) sw.Elapsed.TotalSeconds);
				_totalCount++;
			}
		}

		/// <summary>
		/// Same as Stop, but returns false instead of throwing when this thread has no running or
		/// paused measurement.
		/// </summary>
		public bool TryStop()
		{
			var tid = Thread.CurrentThread.ManagedThreadId;
			Stopwatch sw;

			lock (_mutex)
			{
				if (!_state.ContainsKey(tid))
				{
					return false;
				}

				var state = _state[tid];
				sw = _sw[tid];

				if (state == ExecutionTimeStatisticState.RUNNING ||
				    state == ExecutionTimeStatisticState.PAUSED)
				{
					sw.Stop();
				} else
				{
					return false;
				}
					
				_state[tid] = ExecutionTimeStatisticState.STOPPED;
			}

			lock (_buffer)
			{
				_buffer.Write((float) sw.Elapsed.TotalSeconds);
				_totalCount++;
			}

			return true;
		}

		/// <summary>
		/// Reset the statistic.
		/// </summary>
		public void Reset()
		{
			// Replaces the buffer with an empty one of the same capacity; any other thread's
			// running stopwatch loses its entry too.
			lock (_buffer)
			{
				_buffer = new CircularBuffer<float>(_buffer.Size);
				_totalCount = 0;
			}

			lock (_mutex)
			{
				_sw.Clear();
				_state.Clear();
			}
		}

		/// <summary>
		/// Gets the statistic about the execution time of measured operation.
		/// </summary>
		/// <returns>Returns statistic information about the execution time of measured operation.</returns>
		public Statistic GetStatistic()
		{
			var result = new Statistic();
			float[] samples;

			lock (_buffer)
			{
				// Copies under the lock so the statistics are computed without blocking threads
				// that call Stop.
				samples = _buffer.ToArray();
				result.TotalCount = _totalCount;
			}

			if (samples == null || samples.Length == 0)
				return result;

			result.Min = samples[0];
			result.Max = samples[0];
			result.Mean = samples[0];
			// Std first accumulates the sum of squares and becomes the deviation only at the end.
			result.Std = samples[0] * samples[0];

			for (var i = 1; i < samples.Length; i++)
			{
				var value = samples[i];
				if (value > result.Max)
					result.Max = value;
				if (value < result.Min)
					result.Min = value;

				result.Mean += value;
				result.Std += value * value;
			}

			result.Mean /= samples.Length;
			// Population deviation sqrt(E[x^2] - mean^2); samples 0.5 and 0.7 give mean 0.6 and
			// std sqrt(0.37 - 0.36) = 0.1.
			result.Std = Math.Sqrt(Math.Max(0.0, result.Std / samples.Length - (double) result.Mean * (double) result.Mean));
			result.Last = samples.Last();

			return result;
		}

		/// <summary>
		/// Creates a timer that prepared to measurement. To start measurement, just call 
		/// <see cref="ExecutionTimeProfiler.Stopper.Start"/> or use this instance
		/// in a <see langword="using"/> statement. 
		/// </summary>
		/// <returns>Returns a timer used to perform measurement.</returns>
		[PublicAPI]
		public Stopper CreateTimer()
		{
			return new Stopper(this);
		}

		private readonly Dictionary<int, Stopwatch> _sw = new Dictionary<int, Stopwatch>();
		private readonly Dictionary<int, ExecutionTimeStatisticState> _state = new Dictionary<int, ExecutionTimeStatisticState>();
		private readonly object _mutex = new object();

		private CircularBuffer<float> _buffer;
		private int _totalCount;

		/// <summary>
		/// Represent statistic information about
		/// the execution time of measured operation.
		/// </summary>
		public struct Statistic
		{
			/// <summary>
			/// The minimum time for all measurements.
			/// </summary>
			public Duration Min;
			/// <summary>
			/// The maximum time for all measurements.
			/// </summary>
			public Duration Max;
			/// <summary>
			/// The average time for all measurements.
			/// </summary>
			public Duration Mean;
			/// <summary>
			/// The standard deviation for all measurements.
			/// </summary>
			public Duration Std;
			/// <summary>
			/// The durations of measurement before calling this function.
			/// </summary>
			public Duration Last;
			/// <summary>
			/// The total measurement count.
			/// </summary>
			public int TotalCount;

			/// <summary>Returns a nicely formatted string for the value of this instance.</summary>
			/// <returns>The string representation of the value of this instance</returns>
			public override string ToString()
			{
				// The order is min, mean, max, then std, all in milliseconds.
				return string.Format(CultureInfo.InvariantCulture, "[{0:0.000} {2:0.000} {1:0.000}] std:{3:0.000}", Min[Duration.Unit.msec], Max[Duration.Unit.msec], Mean[Duration.Unit.msec], Std[Duration.Unit.msec]);
			}
		}

		/// <summary>
		/// Represents a measurement helper class.
		/// </summary>
		public class Stopper : IDisposable
		{
			internal Stopper(ExecutionTimeProfiler profiler)
			{
				_profiler = profiler;
				// Creating a Stopper already starts the measurement, so calling Start again at
				// once throws.
				_profiler.Start();
			}

			/// <summary>
			/// Wraps the <see cref="ExecutionTimeProfiler.Start"/> method.
			/// </summary>
			/// <exception cref="System.InvalidOperationException">
			/// Start can only called
			/// if the internal stopwatch is stopped or is in paused state.
			/// </exception>
			public void Start()
			{
				_profiler.Start();
			}
			/// <summary>
			/// Wraps the <see cref="ExecutionTimeProfiler.Stop"/> method.
			/// </summary>
			/// <exception cref="System.InvalidOperationException">
			/// <see cref="ExecutionTimeProfiler.Stop"/> can only called
			/// if the internal stopwatch is in running state to perform stopping and time
			/// calculation, otherwise an <see cref="InvalidOperationException"/> will be
			/// thrown.
			/// </exception>
			public void Stop()
			{
				_profiler.Stop();
			}
			/// <summary>
			/// Wraps the <see cref="ExecutionTimeProfiler.Pause"/> method.
			/// </summary>
			/// <exception cref="System.InvalidOperationException">
			/// Pause can only called if the internal stopwatch is in running state to 
			/// perform pausing of measurement, otherwise an <see cref="InvalidOperationException"/> will be thrown.
			/// </exception>
			public void Pause()
			{
				_profiler.Pause();
			}
			public void Dispose()
			{
				if (_profiler == null)
					return;
				// Stop is skipped when this thread is already stopped; Dispose clears the
				// profiler, so a second call does nothing.
				_profiler.TryStop();
				_profiler = null;
			}

			private ExecutionTimeProfiler _profiler;
		}

		internal enum ExecutionTimeStatisticState
		{
			RUNNING,
			PAUSED,
			STOPPED
		}

		internal ExecutionTimeStatisticState State
		{
			get
			{
				lock (_mutex)
				{
					var tid = Thread.CurrentThread.ManagedThreadId;
					// Throws KeyNotFoundException if the calling thread never started a
					// measurement.
					return _state[tid];
				}
			}
		}
	}
}
