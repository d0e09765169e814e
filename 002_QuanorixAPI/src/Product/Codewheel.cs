/*
 * Describes a rotary code wheel target. It sets degree and revolution units and derives speed,
 * resolution and angle per period from PeriodValue, the periods per revolution.
 */
using System;

namespace Quanorix.API.Product
{
    public class Codewheel : Target
    {
        public Codewheel(String name) : base(name)
        {
            PositionUnit = "°";
            TargetUnit = " ";
            ResolutionUnit = "CPR";
            ResolutionDescription = "Periods per revolution";
            RefEncResolutionUnit = " ";
            RefEncResolutionDescription = "Increments per revolution";
            SpeedUnit = "RPM";
        }

        public override string AxisTitleString { get { return "angle [" + PositionUnit + "]"; } }

        public override string GetMaxSpeedString(byte option, double maxFreq)
        {
            // RPM = 60 · maxFreq / PeriodValue, so 1000 Hz with 500 periods gives 120.
            return String.Format("{0} - {1:F0} [{2}]", option, 60.0 * maxFreq / PeriodValue, SpeedUnit);
        }

        public override string GetResolutionString(byte option)
        {
            // Resolution is PeriodValue · 2^(option − 2). For 1024 periods, option 0 gives 256 and
            // option 4 gives 4096.
            return String.Format("{0} - {1:F0} [{2}]", option, PeriodValue * Math.Pow(2, option - 2), ResolutionUnit);
        }

        public override double GetLengthPerPeriod()
        {
            // Gives degrees per period; 1000 periods give 0.36°.
            return 360.0 / PeriodValue;
        }
    }
}
