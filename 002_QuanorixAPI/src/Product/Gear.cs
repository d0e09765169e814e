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
            // Unlike Codewheel, this multiplies by the period and scales by 1e-6, and shows three
            // decimals.
            return String.Format("{0} - {1:F3} [{2}]", option, PeriodValue * maxFreq / (1.0E6), SpeedUnit);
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
