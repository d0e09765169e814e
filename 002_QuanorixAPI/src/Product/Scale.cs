/*
 * A linear scale target whose PeriodValue, labelled in micrometres, is turned into speed and
 * resolution texts.
 */
using System;

namespace Quanorix.API.Product
{
    public class Scale : Target
    {
        public Scale(string name)
            : base(name)
        {
            PositionUnit = "um";
            TargetUnit = "um";
            ResolutionUnit = "um";
            ResolutionDescription = "Period length";
            RefEncResolutionUnit = "um";
            RefEncResolutionDescription = "Resolution";
            SpeedUnit = "m/s";
        }

        public override string AxisTitleString => "position [" + PositionUnit + "]";

        public override string GetMaxSpeedString(byte option, double maxFreq)
        {
            // Period times maxFreq divided by 1,000,000 turns micrometres per second into m/s: a
            // period of 20 with maxFreq 100000 shows 2.000.
            return string.Format("{0} - {1:F3} [{2}]", option, (this.PeriodValue * maxFreq / 1000000), SpeedUnit);
        }

        public override double GetLengthPerPeriod()
        {
            return this.PeriodValue;
        }
        public override string GetResolutionString(byte option)
        {
            // Each option step halves the period: period 20 with option 3 shows "3 - 2.500 [um]".
            return string.Format("{0} - {1:F3} [{2}]", option, this.PeriodValue / Math.Pow(2, option), this.ResolutionUnit);
        }
    }
}
