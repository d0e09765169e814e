using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using galverex.Log;

namespace galverex
{
	/// <summary>
	/// Provides access to an <see cref="IHighResClock"/> implementation.
	/// It provides additional resolution for the clock of .Net framework.
	/// The regular DateTime.UtcNow has a resolution of system timer (default 15.6ms).
	/// </summary>
	public static class HighResClock
	{
		/// <summary>
		/// Initializes static members of the <see cref="HighResClock"/> class.
		/// </summary>
		static HighResClock()
		{
			_logger = new Logger("HighResClock");
			// The choice is made once in the static constructor and kept for the life of the
			// process.
			if (HighResDateTime2.IsAvailable)
			{
				_clock = new HighResDateTime2();
				_logger.Info("Using GetSystemTimePreciseAsFileTime", LogItemCategory.PROGRAMMER);
			}
			else
			{
				_clock = new HighResDateTime1();
				_logger.Info("GetSystemTimePreciseAsFileTime not supported. Using fallback solution.", LogItemCategory.PROGRAMMER);
			}
		}

		/// <summary>
		/// This property contains the current date and time, expressed as the Coordinated Universal Time (UTC),
		/// with enhanced precision
		/// </summary>
		public static DateTime UtcNow => _clock.UtcNow;

		/// <summary>
		/// This property contains the current date and time, expressed as the local time,
		/// with enhanced precision
		/// </summary>
		public static DateTime Now => _clock.Now;

		/// <summary>
		/// Contains the active high resolution clock implementation.
		/// </summary>
		private static readonly IHighResClock _clock;
		private static readonly Logger _logger;
	}

	/// <summary>
	/// Provides a fallback solution for systems that don't provide a better solution.
	/// This solution works on Win2k and better.
	/// </summary>
	class HighResDateTime1 : IHighResClock
	{
		/// <summary>Initializes a new instance of the <see cref="HighResDateTime1"/> class.</summary>
		public HighResDateTime1()
		{
			// Converts Stopwatch ticks to DateTime ticks, which are 100 ns each; a 10 MHz
			// stopwatch gives 1.0.
			_ticksAdjustNormal = (double)TimeSpan.TicksPerSecond/Stopwatch.Frequency;
			_ticksAdjustSlowdown = 1.0;
			_unreliable = false;


			// The current implementation is really designed to be more accurate on slower hardware.
			if (!Stopwatch.IsHighResolution || _ticksAdjustNormal < 1.414)
				_unreliable = true;
		}

		/// <summary>
		/// This property contains the current date and time, expressed as the Coordinated Universal Time (UTC),
		/// with enhanced precision. 
		/// </summary>
		public DateTime UtcNow => MakeHighResolution(DateTime.UtcNow);

		/// <summary>
		/// This property contains the current date and time, expressed as the local time,
		/// with enhanced precision. 
		/// </summary>
		public DateTime Now => UtcNow.ToLocalTime();

		private DateTime MakeHighResolution(DateTime dt)
		{
			// Get raw ticks.  Don't use RDTSC here, rogue processes cause bad behavior.
			var sw = Stopwatch.GetTimestamp();

			if (_unreliable)
			{
				// Stopwatch isn't reliable, return dt unmodified
				return dt;
			}

			lock (_mutex)
			{
				// Has the system clock ticked?
				var forceStopWatchSyncToSystemClock = false;
				// A change in the system value means a new system tick, which forces a resync
				// below.
				if (dt.Ticks != _lastSystemTicks)
				{
					// The system clock has ticked.
					_lastSystemTicks = dt.Ticks;

					// Remember to force the stopwatch to resync to the system clock.
					forceStopWatchSyncToSystemClock = true;
				}

				// This is the 1st tick recorded.
				if (_lastTS == 0)
				{
					// Record raw ticks
					_lastTicks = dt.Ticks;
					_lastTS = sw;
					_adjustTicks = false;

					// Just return system dt, don't modify
					return dt;
				}

				// Adjust for elapsed ticks.  
				var estimatedTicks = _lastTicks + (long) ((sw - _lastTS)*(_adjustTicks ? _ticksAdjustSlowdown : _ticksAdjustNormal));

				// If we're lucky, the time is good and we don't need to fix anything
				if (dt.Ticks >= estimatedTicks)
				{
					// Record raw ticks
					_lastTicks = dt.Ticks;
					_lastTS = sw;
					_adjustTicks = false;

					// Just return system dt, don't modify
					return dt;
				}
				
				// When the system tick time wasn't updated, we need to apply an interpolated value.
				if (forceStopWatchSyncToSystemClock)
				{
					// Record the new time as our latest stopWatch raw/adjusted ticks
					_lastTicks = estimatedTicks;
					_lastTS = sw;
					_adjustTicks = true;
				}

				// Return the adjusted clock time.
				return new DateTime(estimatedTicks, dt.Kind);
			}

		}

		private readonly object _mutex = new object();
		private readonly double _ticksAdjustNormal;
		private readonly double _ticksAdjustSlowdown;
		private readonly bool _unreliable;

		private long _lastTicks;
		private long _lastTS;
		private bool _adjustTicks;
		private long _lastSystemTicks;
	}

	/// <summary>
	/// This solution works on Win8+ and Win10
	/// Defined in WinBase.h:
	/// VOID WINAPI GetSystemTimePreciseAsFileTime(
	/// _Out_ LPFILETIME lpSystemTimeAsFileTime
	/// );
	/// </summary>
	class HighResDateTime2 : IHighResClock
	{
		/// <summary>
		/// Initializer
		/// </summary>
		public HighResDateTime2()
		{
			if (!IsAvailable)
				throw new InvalidOperationException("High resolution clock isn't available.");
		}

		[DllImport("kernel32.dll", EntryPoint = "GetSystemTimePreciseAsFileTime")]
		private static extern void GetSystemTimePreciseAsFileTime(out long filetime);

		/// <summary>
		/// Determines if the <see cref="HighResDateTime2"/> class is available.
		/// </summary>
		public static bool IsAvailable
		{
			get
			{
				// Calling the function is the probe: an export missing from kernel32 raises
				// EntryPointNotFoundException, a missing kernel32 (off Windows) DllNotFoundException.
				try
				{
					long l;
					GetSystemTimePreciseAsFileTime(out l);
					return true;
				}
				catch (EntryPointNotFoundException)
				{
					return false;
				}
				catch (DllNotFoundException)
				{
					return false;
				}
			}
		}

		/// <summary>
		/// This property contains the current date and time, expressed as the local time,
		/// with enhanced precision
		/// </summary>
		public DateTime Now => UtcNow.ToLocalTime();

		/// <summary>
		/// This property contains the current date and time, expressed as the 
		/// Coordinated Universal Time (UTC), with enhanced precision.
		/// </summary>
		public DateTime UtcNow
		{
			get
			{
				long filetime;
				GetSystemTimePreciseAsFileTime(out filetime);
				// FILETIME counts 100 ns intervals from 1601 in UTC.
				return DateTime.FromFileTimeUtc(filetime);
			}
		}
	}
}
