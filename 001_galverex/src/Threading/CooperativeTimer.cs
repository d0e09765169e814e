using System;
using System.Diagnostics;
using System.Threading;

using galverex.Events;

namespace galverex.Threading
{
	/// <summary>
	/// This is a specialized implementation of a timer. While System.Timers.Timer
	/// and System.Threading.Timer also exist to call a specific procedure after
	/// a specified interval, both still can not cope with action blocking this
	/// thread for an unspecified time. This does not work as the interval is
	/// considered between two starts of the action.
	/// 
	/// CooperativeTimer is different as its TimerFun is always called after
	/// the current iteration is finished. The interval is counted as the delay
	/// between two calls of the procedure.
	/// 
	/// So, if the CooperativeTimer's procedure is called every second and the 
	/// processing requires about 4 seconds, it can not be called in real-time.
	/// The timer will call the TimerFun to be called immediately after its finish
	/// and raise TimerOverload if this happens repeatedly.
	/// If the processing wouldn't take 4 seconds but just about 500ms it would
	/// wait about 500ms in total.
	/// </summary>
	public class CooperativeTimer
	{
		public event EventHandler<CooperativeTimerOverloadEventArgs> TimerOverload;
		public event EventHandler<CooperativeTimerErrorEventArgs> TimerError;
		public event EventHandler<CooperativeTimerElapsedEventArgs> TimerElapsed;

		readonly object _mutex = new object();

		private readonly bool _loop = true;
		private double _duration = -1;
		/// <summary>
		/// The worker reads this every cycle, so a change takes effect on the next wait.
		/// </summary>
		private volatile int _interval;
		private int _delay;
		private volatile bool _running = false;

		private Thread _thread;

		public CooperativeTimer()
		{
		}

		public CooperativeTimer(EventHandler<CooperativeTimerElapsedEventArgs> timerFun, int interval)
		{
			TimerElapsed = timerFun;
			_interval = interval;
		}

		public CooperativeTimer(EventHandler<CooperativeTimerElapsedEventArgs> timerFun, int interval, int delay)
		{
			TimerElapsed = timerFun;
			_interval = interval;
			_delay = delay;
		}

		public CooperativeTimer(EventHandler<CooperativeTimerElapsedEventArgs> timerFun, int interval, int delay, bool loop)
		{
			TimerElapsed = timerFun;
			_interval = interval;
			_delay = delay;
			_loop = loop;
		}

		public void Start()
		{
			lock (_mutex)
			{
				if (_running)
					throw new SystemException("Timer is already running");

				_running = true;
				// A background thread does not keep the process alive if Stop is never called.
				_thread = new Thread(_runThread)
				{
					IsBackground = true,
					Name = "CooperativeTimer"
				};
				_thread.Start();
			}
		}

		public void Stop()
		{
			lock (_mutex)
			{
				if (!_running)
					throw new SystemException("Timer was not running");

				_running = false;
			}
			// The join runs outside the lock and allows ten intervals plus twice the mean run
			// time. With interval 100 and mean 30 that is 1060 ms; before the first run the mean
			// is -1, giving 998 ms.
			if (!_thread.Join(Interval * 10 + (int)(MeanExecutionDuration * 2)))
				throw new SystemException("Unable to stop timer. Possibly an EventHandler is blocked");

			_thread = null;
		}

		/// <summary>
		/// Only clears the flag and does not wait, so a handler may still be running when this
		/// returns.
		/// </summary>
		public void UnsafeStop()
		{
			lock (_mutex)
			{
				if (!_running)
					throw new SystemException("Timer was not running");

				_running = false;
			}
		}	

		public int Interval
		{
			get => _interval;

			set => _interval = value;
		}

		public int Delay
		{
			get
			{
				lock (_mutex)
				{
					return _delay;
				}
			}

			set
			{
				lock (_mutex)
				{
					_delay = value;
				}
			}
		}

		public bool Running => _running;

		public double MeanExecutionDuration
		{
			get
			{
				lock (_mutex)
				{
					return _duration;
				}
			}
		}

		/// <summary>
		/// Waits at most the specified number of milliseconds using
		/// the timers's resolution.
		/// </summary>
		/// <param name="milliseconds"></param>
		/// <returns>True if stopped, false if terminated regularly.</returns>
		protected bool Wait(int milliseconds)
		{
			Stopwatch sw = Stopwatch.StartNew();
			// Polls every 10 ms so Stop is noticed during the start delay. The result is true when
			// the timer was stopped.
			while (sw.ElapsedMilliseconds < milliseconds)
			{
				Thread.Sleep(10);
				if (!_running) break;
			}

			return !_running;
		}

		private void _runThread()
		{
			// Bound on the thread itself, the only place its operating-system id is known.
			ThreadMonitor.BindThreadName(AppDomain.GetCurrentThreadId(), Thread.CurrentThread.Name);
			try
			{
				if (Wait(_delay)) return;

				var sw = new System.Diagnostics.Stopwatch();

				uint overloadCount = 0;

				do
				{
					sw.Reset();
					sw.Start();

					ICooperativeTimerEventArgs e = null;
					try
					{
						if (TimerElapsed != null)
						{
							e = new CooperativeTimerElapsedEventArgs();
							TimerElapsed(this, (CooperativeTimerElapsedEventArgs)e);
						}
					}
					catch (Exception ex)
					{
						if (TimerError != null)
						{
							// The error args carry over StopTimer from the elapsed args.
							if (e != null)
								e = new CooperativeTimerErrorEventArgs(ex, e.StopTimer);
							else
								e = new CooperativeTimerErrorEventArgs(ex);

							TimerError(this, (CooperativeTimerErrorEventArgs)e);
						}
					}
					finally
					{
						if (e != null && e.StopTimer)
							_running = false;
					}

					sw.Stop();

					// The first run seeds the mean, then a moving average weights each new run at
					// 5%. With mean 100 and a 200 ms run the mean becomes 105.
					if (_duration < 0)
						_duration = sw.ElapsedMilliseconds;
					else
						_duration = _duration * 0.95 + sw.ElapsedMilliseconds * 0.05;

					// give a 5 ms grace
					if ((_interval - sw.ElapsedMilliseconds) > 0)
						overloadCount = 0;
					else if (_interval - (int)_duration < -5)
						overloadCount++;

					// The counter resets whenever a run ends inside the interval, and grows only
					// when the mean exceeds the interval by more than 5 ms. From the fourth such
					// cycle on, TimerOverload fires every cycle until a run fits again.
					if (overloadCount > 3)
					{
						if (TimerOverload != null)
						{
							if (e != null)
								e = new CooperativeTimerOverloadEventArgs(e.StopTimer);
							else
								e = new CooperativeTimerOverloadEventArgs();

							try
							{
								TimerOverload(this, (CooperativeTimerOverloadEventArgs)e);
							}
							finally
							{
								if (e.StopTimer)
									_running = false;
							}
						}
					}

					// Waits the interval minus the mean run time, at least 1 ms. With interval
					// 1000 and mean 300 it sleeps 700 ms.
					var time = Math.Max(1, _interval - (int)_duration);

					if (time > 1000)
					{
						// sleep to interruptible
						var i = time / 1000;
						// Long waits are split into 1 s steps so a stop ends the wait early. The
						// remainder below one second is always slept.
						for (var j = 0; j < i; ++j)
						{
							Thread.Sleep(1000);
							if (!_running) break;
						}
						Thread.Sleep(time % 1000);
					}
					else
						Thread.Sleep(time);
				} while (_running && _loop);
			}
			catch (Exception ex)
			{
				// Exceptions from the overload or error handlers end the thread. They are reported
				// once more with StopTimer set.
				var ev = TimerError;
				ev?.Invoke(this, new CooperativeTimerErrorEventArgs(ex, true));
			}
			finally
			{
				// Running always reads false once the thread ends, including after a single run
				// when looping is off.
				_running = false;
			}
		}
	}

	#region EventArgs

	public class CooperativeTimerElapsedEventArgs : EventArgs, ICooperativeTimerEventArgs
	{
		public CooperativeTimerElapsedEventArgs()
		{
		}

		public CooperativeTimerElapsedEventArgs(bool stopTimer)
		{
			StopTimer = stopTimer;
		}

		public bool StopTimer { get; set; }
	}

	public class CooperativeTimerErrorEventArgs : ExceptionEventArgs, ICooperativeTimerEventArgs
	{
		public CooperativeTimerErrorEventArgs(Exception ex)
			: base(ex)
		{
		}

		public CooperativeTimerErrorEventArgs(Exception ex, bool stopTimer)
			: base(ex)
		{
			StopTimer = stopTimer;
		}

		public bool StopTimer { get; set; }
	}

	public class CooperativeTimerOverloadEventArgs : EventArgs, ICooperativeTimerEventArgs
	{
		public CooperativeTimerOverloadEventArgs()
		{
		}

		public CooperativeTimerOverloadEventArgs(bool stopTimer)
		{
			StopTimer = stopTimer;
		}

		public bool StopTimer { get; set; }
	}
	#endregion
}
