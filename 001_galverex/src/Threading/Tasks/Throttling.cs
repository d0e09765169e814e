/*
 * Paces repeated calls to a target rate: each ThrottleAsync records a millisecond timestamp in a
 * circular buffer, then delays by however far the recorded calls are ahead of the target spacing.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using galverex.Collections;

namespace galverex.Threading.Tasks
{
    public sealed class Throttling
    {
        public Throttling(double targetFrequency, int? measureCount = null)
        {
            if (targetFrequency <= 0.0d)
                throw new ArgumentOutOfRangeException(nameof(targetFrequency), "Target frequency must not be zero or below.");
            // A null count compares as false here and is replaced by the default below; for
            // example, 10 Hz gives max(10, 100) = 100 samples and 0.5 Hz gives 10.
            if (measureCount < 2)
                throw new ArgumentOutOfRangeException("measureCount", "Measure count must not be less than two.");

            if (!measureCount.HasValue)
                measureCount = Math.Max(10, (int)Math.Ceiling(targetFrequency * 10.0d));

            _timestamps    = new SimpleCircularBuffer<long>(measureCount.Value);
            // Target spacing in milliseconds; for example, 10 Hz gives 99.995 ms.
            _targetDuration = 999.95d / targetFrequency;
            this.TargetFrequency = targetFrequency;
        }

        public double TargetFrequency { get; }

        private void RecordTime()
        {
            _lastTimestamp = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
            _timestamps.Enqueue(_lastTimestamp);
        }

        public void ClearTimeRecords()
        {
            _timestamps.Clear();
            _lastTimestamp = 0;
        }

        private int GetThrottlingTime()
        {
            if (_timestamps.Count < 2)
            {
                return 0;
            }

            var elapsed = _lastTimestamp - _timestamps.First();
            var samples = _timestamps.Count - 1;
            // Subtracts the time the samples did take from the time they should have taken. For
            // example, three stamps spanning 150 ms at 10 Hz give 2 × 99.995 − 150 = 49.99,
            // truncated to 49 ms; calls already running behind give 0.
            return (int)Math.Max(0, (samples * _targetDuration) - elapsed);
        }

        public async Task<int> ThrottleAsync(CancellationToken cancellationToken = default)
        {
            RecordTime();
            var delay = GetThrottlingTime();
            if (delay > 0)
            {
                await Task.Delay(delay, cancellationToken);
            }
            return delay;
        }

        private readonly SimpleCircularBuffer<long> _timestamps;
        private readonly double _targetDuration;
        private long _lastTimestamp;
    }

}
