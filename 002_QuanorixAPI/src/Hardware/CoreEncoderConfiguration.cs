using galverex.Serialization.ParameterNodes;
using Quanorix.API.Definitions;
using Quanorix.API.Product;

namespace Quanorix.API.Hardware
{
    /// <summary>
    /// Core settings of one encoder chip: target, orientation (A), max. speed (BB), resolution (CC)
    /// and voltage (E), plus the 12 shadow bytes the core scripts are built from.
    /// </summary>
    [ParameterNode]
    public class CoreEncoderConfiguration : EncoderConfigurationBase
    {
        Target _target;
        OrientationOption _orientation;
        MaxSpeedOption _maxSpeed;
        ResolutionOption _resolution;
        VoltageOption _voltage;
        byte[] _shadowData = new byte[12];

        CoreEncoderConfiguration()
        { }

        public CoreEncoderConfiguration(ConfigurationLocation loc) : base(loc) { }

        public Target Target { get { return _target; } set { ChangeProperty(ref _target, value); } }

        [ParameterNodeProperty(IgnoreReadingNonExistant = true)]
        public OrientationOption Orientation { get { return _orientation; } set { ChangeProperty(ref _orientation, value); } }

        [ParameterNodeProperty(IgnoreReadingNonExistant = true)]
        public MaxSpeedOption MaxSpeed { get { return _maxSpeed; } set { ChangeProperty(ref _maxSpeed, value); } }

        [ParameterNodeProperty(IgnoreReadingNonExistant = true)]
        public ResolutionOption Resolution { get { return _resolution; } set { ChangeProperty(ref _resolution, value); } }

        [ParameterNodeProperty(IgnoreReadingNonExistant = true)]
        public VoltageOption Voltage { get { return _voltage; } set { ChangeProperty(ref _voltage, value); } }

        public byte[] ShadowData { get { return _shadowData; } set { ChangeProperty(ref _shadowData, value); } }

        /// <summary>
        /// Length of one target period in display units (um for a scale, degrees otherwise).
        /// </summary>
        public double PeriodLength { get { return Target.GetLengthPerPeriod(); } }

        public int IndexesPerPeriod { get { return Resolution.IndexPulses; } }

        /// <summary>
        /// Quadrature counts from one index pulse to the next: 4 counts per cycle, CPP cycles per
        /// period, shared by the index pulses of the period.
        /// </summary>
        public int IndexCount { get { return 4 * Resolution.CPP / IndexesPerPeriod; } }

        /// <summary>
        /// Converts quadrature counts into display units, e.g. 4*CPP counts give one period.
        /// </summary>
        public double CalculateDisplayUnitFromCount(int count)
        {
            return count * PeriodLength / (4.0 * Resolution.CPP);
        }

        /// <summary>
        /// The two orientation bytes for a coil mode, high byte first: { orientation 2,
        /// orientation 1 }. Bits 0-1 of orientation 1 take the low half of the coil mode and bits
        /// 0-1 of orientation 2 the high half; the tap bits 2-7 are kept as the first-choice bytes
        /// of the memory map hold them.
        /// </summary>
        public byte[] GetOrientationData(MemoryMapping map, byte coilMode)
        {
            byte orient1 = (byte)((map.MemoryEntries[MemoryMapping.Addressing.OTP_FC_ORIENTATION_BYTE1].Data & 0xFC) | (coilMode & 0x03));
            byte orient2 = (byte)((map.MemoryEntries[MemoryMapping.Addressing.OTP_FC_ORIENTATION_BYTE2].Data & 0xFC) | ((coilMode >> 2) & 0x03));
            return new byte[] { orient2, orient1 };
        }

        public override void CopyFrom(EncoderConfigurationBase src)
        {
            var temp = src as CoreEncoderConfiguration;
            if (temp != null)
            {
                Target = temp.Target;
                CopyFromWOTarget(temp);
            }
        }

        /// <summary>
        /// As CopyFrom, but the target stays as it is.
        /// </summary>
        public void CopyFromWOTarget(EncoderConfigurationBase src)
        {
            var temp = src as CoreEncoderConfiguration;
            if (temp != null)
            {
                Orientation = temp.Orientation;
                MaxSpeed = temp.MaxSpeed;
                Resolution = temp.Resolution;
                Voltage = temp.Voltage;
                ShadowData = (byte[])temp.ShadowData?.Clone();
            }
        }

        public override void SetConfig(ParameterNode node) { }

        public override ParameterNode GetConfig()
        {
            // The options are serialized through their properties
            return null;
        }
    }
}
