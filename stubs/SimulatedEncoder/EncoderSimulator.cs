// Stands in for the encoder hardware (interface board and encoder chip) behind
// IEncoderCommmunication, which is not rebuilt here. Every answer is computed from the simulated
// state below: the supply and the chip's mode, its OTP, RAM parameters and LUT, and a target
// moving past the sensor at constant speed with a small periodic error.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Quanorix.API.Communication;
using Quanorix.API.Hardware;
using Quanorix.API.Results;

namespace SimulatedEncoder
{
    /// <summary>
    /// A single-chip encoder on its interface board. Positions are in the target's display unit
    /// (um for a scale, degrees for a code wheel).
    /// </summary>
    public class EncoderSimulator : IEncoderCommmunication
    {
        private enum ChipMode { Off, LowVoltage, Idle, Test, Application, Calibration }

        /// <summary>
        /// Current drawn in each mode, in mA, indexed by ChipMode.
        /// </summary>
        private static readonly double[] ModeCurrent = { 0.0, 2.0, 5.0, 10.0, 12.0, 9.0 };

        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly object _lock = new object();
        private readonly double _period;
        private readonly int _countsPerPeriod;
        private readonly double _refStep;
        private readonly ushort _version;

        private bool _connected;
        private ChipMode _mode;
        private double _vdd;
        private bool _turbo;
        private bool _z0Count;
        private readonly byte[] _otp = Enumerable.Repeat((byte)0xFF, 1024).ToArray();
        private readonly byte[] _ram = new byte[256];
        private readonly ushort[] _lut = new ushort[EncoderLUT.NUMBER_OF_ENTRIES];

        private double _x0, _speed, _t0;
        private long _lastCount, _counterOrigin;
        private short _indexes;
        private double _refStart;
        private volatile bool _abiStopped;

        /// <param name="periodLength">Length of one period of the target.</param>
        /// <param name="countsPerPeriod">Quadrature counts per period (4 x CPP); the index comes once per period.</param>
        /// <param name="referenceStep">Distance of one count of the reference encoder.</param>
        /// <param name="version">Value the chip's version register reads.</param>
        public EncoderSimulator(double periodLength, int countsPerPeriod, double referenceStep, ushort version)
        {
            _period = periodLength;
            _countsPerPeriod = countsPerPeriod;
            _refStep = referenceStep;
            _version = version;
        }

        /// <summary>
        /// Amplitude of the sensor's periodic error as a fraction of the period.
        /// </summary>
        public double NonLinearity { get; set; } = 0.01;

        /// <summary>
        /// Resistance of the supply line in ohms; the encoder's current drops the voltage across it.
        /// </summary>
        public double SupplyResistance { get; set; } = 1.0;

        /// <summary>
        /// True position of the target. Setting it places the target there at rest.
        /// </summary>
        public double Position
        {
            get { lock (_lock) return _x0 + _speed * Math.Max(0.0, _clock.Elapsed.TotalSeconds - _t0); }
            set { lock (_lock) { _x0 = value; _speed = 0; _t0 = _clock.Elapsed.TotalSeconds; } }
        }

        /// <summary>
        /// Keeps the target still for delay seconds, then moves it at speed (units per second).
        /// </summary>
        public void Move(double speed, double delay)
        {
            lock (_lock)
            {
                _x0 = Position;
                _speed = speed;
                _t0 = _clock.Elapsed.TotalSeconds + delay;
            }
        }

        public event PropertyChangedEventHandler ConnectionChanged;
        public event EventHandler TriggeredMeasurementPointsReceived;

        public Task Connect()
        {
            _connected = true;
            ConnectionChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsConnected)));
            return Task.CompletedTask;
        }

        public void Disconnect()
        {
            _connected = false;
            ConnectionChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsConnected)));
        }

        public bool IsConnected() => _connected;

        public FirmwareResult ReadFirmware() => new FirmwareResult("Simulated encoder") { BoosterVoltage = _vdd };

        #region supply and modes
        private SupplyResult Supply()
        {
            double current = ModeCurrent[(int)_mode];
            double volt = _mode == ChipMode.Off ? 0.0 : _vdd - current / 1000.0 * SupplyResistance;
            return new SupplyResult { CommandedSupplyVoltage = _vdd, SupplyVoltage = volt, SupplyCurrent = current };
        }

        private SupplyResult SetMode(ChipMode mode, double vdd)
        {
            _mode = mode;
            _vdd = vdd;
            return Supply();
        }

        public SupplyResult SetVDDValue(double vdd) => SetMode(_mode == ChipMode.Off ? ChipMode.Idle : _mode, vdd);
        public SupplyResult Check2V() => SetMode(ChipMode.LowVoltage, 2.0);
        public SupplyResult Check3V() => SetMode(ChipMode.LowVoltage, 3.0);
        public SupplyResult ApplicationMode() => SetMode(ChipMode.Application, _vdd);
        public SupplyResult ElectricTest() => SetMode(ChipMode.Application, _vdd);
        public SupplyResult Calibrate() => SetMode(ChipMode.Calibration, _vdd);
        public SupplyResult ReadPower() => Supply();

        public CommandResult SetCTMode()
        {
            SetMode(ChipMode.Test, _vdd);
            return new CommandResult();
        }

        public CommandResult SetP6Mode() => SetCTMode();

        public InitModeResult InitMode() => new InitModeResult(Supply()) { CommandedSupplyVoltage = _vdd, IsSingleChip = true, IsTurbo = _turbo };

        public CommandResult TurboMode()
        {
            _turbo = true;
            return new CommandResult();
        }

        public CommandResult ResetSensor()
        {
            _abiStopped = true;
            SetMode(ChipMode.Idle, _vdd);
            return new CommandResult();
        }

        /// <summary>
        /// A single chip: the active sensor stays 1.
        /// </summary>
        public ReadParameterResult ChangeSensor() => new ReadParameterResult { Value = 1 };

        public ReadParameterResult Version() => new ReadParameterResult { Value = _version };

        public ElectricalTestResult MeasureElectricTest()
        {
            double periods = Math.Abs(_clock.Elapsed.TotalSeconds >= _t0 ? _speed : 0.0) / _period;
            double ab = periods * _countsPerPeriod / 4;
            return new ElectricalTestResult(new List<double> { ab, ab, periods, 0, 0, 0 });
        }
        #endregion

        #region memories
        public CommandResult WriteParam(ushort address, byte value)
        {
            if (address >= _ram.Length) return new CommandResult(ErrorMessage.INVALID_VALUE);
            _ram[address] = value;
            return new CommandResult();
        }

        public ReadParameterResult ReadParam(ushort address)
        {
            if (address >= _ram.Length) return new ReadParameterResult(ErrorMessage.INVALID_VALUE);
            return new ReadParameterResult { Address = address, Value = _ram[address] };
        }

        /// <summary>
        /// LUT words sit at 0x100..0x1FF and hold 12 bits.
        /// </summary>
        public CommandResult WriteLUT(ushort address, ushort value)
        {
            if (address < 0x100 || address >= 0x100 + _lut.Length) return new CommandResult(ErrorMessage.INVALID_VALUE);
            _lut[address - 0x100] = (ushort)(value & 0xFFF);
            return new CommandResult();
        }

        public ReadParameterResult ReadLUT(ushort address)
        {
            if (address < 0x100 || address >= 0x100 + _lut.Length) return new ReadParameterResult(ErrorMessage.INVALID_VALUE);
            return new ReadParameterResult { Address = address, Value = _lut[address - 0x100] };
        }

        /// <summary>
        /// Programming can only clear bits: a programmed bit stays.
        /// </summary>
        public CommandResult WriteOTP(ushort address, byte value)
        {
            if (address >= _otp.Length) return new CommandResult(ErrorMessage.INVALID_VALUE);
            _otp[address] &= value;
            return new CommandResult();
        }

        public CommandResult Write(ushort address, byte value) => WriteOTP(address, value);

        public ReadParameterResult Read(ushort address)
        {
            if (address >= _otp.Length) return new ReadParameterResult(ErrorMessage.INVALID_VALUE);
            return new ReadParameterResult { Address = address, Value = _otp[address] };
        }
        #endregion

        #region position and counters
        /// <summary>
        /// Position the sensor reports for the true position x: x plus its periodic error, corrected
        /// by the RAM LUT entry of the raw phase (12-bit angle, 45 deg = 1/8 period).
        /// </summary>
        private double SensorPosition(double x)
        {
            double phase = 2 * Math.PI * x / _period;
            double raw = x + NonLinearity * _period * (Math.Sin(phase) + 0.5 * Math.Sin(2 * phase + 1.0) + 0.25 * Math.Sin(3 * phase + 2.0));
            double frac = raw / _period - Math.Floor(raw / _period);
            return raw + new LUTEntry(0, _lut[(int)(frac * _lut.Length) % _lut.Length]).Angle / 360.0 * _period;
        }

        private long Count(double x) => (long)Math.Floor(SensorPosition(x) / _period * _countsPerPeriod);

        private int RefCount(double x) => (int)Math.Floor((x - _refStart) / _refStep);

        private long PeriodOf(long count) => (long)Math.Floor((double)count / _countsPerPeriod);

        /// <summary>
        /// Brings the counters to the target's position; with Z0 counting on, every index passed
        /// is counted and the counter restarts from the last one.
        /// </summary>
        private double Advance()
        {
            double x = Position;
            long count = Count(x);
            long before = PeriodOf(_lastCount), after = PeriodOf(count);
            if (_z0Count && after != before)
            {
                _indexes += (short)Math.Abs(after - before);
                _counterOrigin = (after > before ? after : after + 1) * _countsPerPeriod;
            }
            _lastCount = count;
            return x;
        }

        private CommandResult StartCounters()
        {
            lock (_lock)
            {
                _abiStopped = true;
                _refStart = Position;
                _lastCount = _counterOrigin = Count(_refStart);
                _indexes = 0;
            }
            return new CommandResult();
        }

        public CommandResult StartCounter1() => StartCounters();
        public CommandResult StartCounter2() => StartCounters();
        public CommandResult StartCounter1Ref() => StartCounters();
        public CommandResult Startcounter2Ref() => StartCounters();
        public CommandResult StartABI1() => StartCounters();
        public CommandResult StartABI2() => StartCounters();
        public CommandResult DAQ() => new CommandResult();

        public CommandResult StopCounterRef() => StopCounter();

        public CommandResult StopCounter()
        {
            _abiStopped = true;
            return new CommandResult();
        }

        public CommandResult ChangeZ0Count(out bool enabled)
        {
            lock (_lock) enabled = _z0Count = !_z0Count;
            return new CommandResult();
        }

        public CounterRefResult ReadCounter32Ref()
        {
            lock (_lock)
            {
                double x = Advance();
                return new CounterRefResult { ABCounter = (int)(_lastCount - _counterOrigin), IndexCounter = _indexes, ABCounterRef = RefCount(x) };
            }
        }

        public CounterResult ReadCounter32()
        {
            lock (_lock)
            {
                Advance();
                return new CounterResult { ABCounter = (int)(_lastCount - _counterOrigin), IndexCounter = _indexes };
            }
        }

        public CounterResult ReadCounter()
        {
            var res = ReadCounter32();
            res.ABCounter = (short)res.ABCounter;
            return res;
        }

        /// <summary>
        /// Phase of the reported position within its period, 0..65535.
        /// </summary>
        public EncoderPositionResult ReadADC()
        {
            double p = SensorPosition(Position) / _period;
            return new EncoderPositionResult { EncoderPosition = (int)((p - Math.Floor(p)) * 65536) };
        }

        /// <summary>
        /// Follows the target and raises one triggered point per count passed: (point number,
        /// reference count, 6 at the index, 1 for a backward step, else 0). Ends after count points
        /// or when the encoder is stopped.
        /// </summary>
        public Task<CommandResult> ReadABI(ushort count)
        {
            _abiStopped = false;
            return Task.Run(() =>
            {
                double step = _period / _countsPerPeriod / 8;
                double x = Position;
                long last = Count(x);
                int sent = 0;
                while (sent < count && !_abiStopped)
                {
                    Thread.Sleep(1);
                    double target = Position;
                    while (sent < count && !_abiStopped && Math.Abs(target - x) >= step)
                    {
                        x += Math.Sign(target - x) * step;
                        long c = Count(x);
                        if (c == last) continue;
                        int flag = Math.Max(c, last) % _countsPerPeriod == 0 ? 6 : (c < last ? 1 : 0);
                        var point = new HIDCommunication.TriggeredMeasurementPointReceivedEventArgs(new Tuple<int, int, int>(sent++, RefCount(x), flag));
                        TriggeredMeasurementPointsReceived?.Invoke(this, point);
                        last = c;
                    }
                }
                return sent < count ? new CommandResult("Triggered read stopped before all points arrived.") : new CommandResult();
            });
        }
        #endregion
    }
}
