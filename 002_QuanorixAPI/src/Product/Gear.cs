using System;

namespace Quanorix.API.Product
{
    /// <summary>
    /// Gear target. PeriodValue is the tooth count.
    /// </summary>
    public class Gear : Target
    {
        public Gear(String name) : base(name)
        {
            PositionUnit = "°";
            TargetUnit = " ";
            ResolutionUnit = " ";
            ResolutionDescription = "Number of teeth";
            RefEncResolutionUnit = " ";
            RefEncResolutionDescription = "Increments per revolution";
            SpeedUnit = "RPM";
        }

        public override string AxisTitleString { get { return "angle [" + PositionUnit + "]"; } }

        public override string GetMaxSpeedString(byte option, double maxFreq)
        {      
            // Divides the frequency by the tooth count and scales it to revolutions per minute,
            // with three decimals. Example: 1000 Hz over 50 teeth gives 1200 RPM.
            return String.Format("{0} - {1:F3} [{2}]", option, maxFreq / PeriodValue * 60.0, SpeedUnit);
        }

        public override string GetResolutionString(byte option)
        {
            // Each option step halves the value. Example: 64 teeth at option 2 gives 16.000.
            return String.Format("{0} - {1:F3} [{2}]", option, PeriodValue / Math.Pow(2, option), ResolutionUnit);
        }

        public override double GetLengthPerPeriod()
        {
            return 360.0 / PeriodValue;
        }
	}
}
