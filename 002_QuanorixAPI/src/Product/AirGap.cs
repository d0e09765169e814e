/*
 * Converts a measured ratio into an air gap and rescales a 0770 value when the air gap changes,
 * using three coefficients read from the TargetAirGap table for a target type and period. It also
 * packs a coil mode and a tap selection into two configuration bytes, and regsToCM reads the coil
 * mode back. ParamsFromDb must succeed before the two calculations mean anything. ParamsValid
 * reports whether it did and whether all three coefficients are non-zero.
 */
using System;
using System.Data;
using System.Globalization;
using Quanorix.API.Database;
using Quanorix.API.Definitions;
using Quanorix.API.Exceptions;

namespace Quanorix.API.Product
{
    public class AirGap
    {
        public enum CoilTapSelectionEnum { C0_7, C7_0 }

        private double _mult_ratio;
        private double _sum_ratio;
        private double _sum_0770;

        public bool ParamsLoaded { get; set; } = false;
        /// <summary>
        /// False after a failed lookup, and also when any coefficient was read as zero.
        /// </summary>
        public bool ParamsValid { get { return ParamsLoaded && _mult_ratio != 0 && _sum_ratio != 0 && _sum_0770 != 0; } }

        public void ParamsFromDb(Type targetType, double periodValue)
        {
            // Scale maps to 1 and Codewheel to 2; any other type, such as Gear, falls through to
            // 0.
            int targetTypeID = 0;
            if (targetType.Equals(typeof(Scale))) targetTypeID = 1;
            else if (targetType.Equals(typeof(Codewheel))) targetTypeID = 2;

            // The period is formatted with the invariant culture, so the query uses a dot as
            // decimal separator whatever the current locale is.
            DataRow row = ProductDatabase.Instance.SelectFirst($"* FROM TargetAirGap WHERE TargetTypeID = {targetTypeID} AND PeriodValue = {periodValue.ToString(CultureInfo.InvariantCulture)}");
            // When no row is found, ParamsLoaded is cleared so the earlier parameters are not used.
            if (row != null)
            {
                // Each read passes 0.0 as the fallback value, and a zero coefficient makes
                // ParamsValid false.
                _mult_ratio = DatabaseConnector.GetRowValue<double>(row, "mult_ratio", 0.0);
                _sum_ratio = DatabaseConnector.GetRowValue<double>(row, "sum_ratio", 0.0);
                _sum_0770 = DatabaseConnector.GetRowValue<double>(row, "sum_0770", 0.0);
                ParamsLoaded = true;
            }
            else ParamsLoaded = false;
        }
        public double AirGapFromRatio(double ratio)
        {
            // Logarithmic model: gap = mult_ratio · ln(ratio) + sum_ratio, so a ratio of 1 gives
            // sum_ratio. A ratio of zero gives negative infinity inside the log, and a negative
            // ratio gives NaN.
            return _mult_ratio * Math.Log(ratio) + _sum_ratio;
        }
        public double Adjust0770FromAirGap(double initial0770, double initialAirGap, double newAirGap)
        {
            // Scales initial0770 by (ln(new) + sum_0770) / (ln(initial) + sum_0770). For example,
            // with sum_0770 = 0, initial0770 = 100, and gaps e and e², the result is 200.
            return initial0770 * (Math.Log(newAirGap) + _sum_0770) / (Math.Log(initialAirGap) + _sum_0770);
        }

        public static int regsToCM(byte acCfg5, byte acCfg6)
        {
            // The low two bits of acCfg5 become bits 0–1 and those of acCfg6 become bits 2–3. For
            // example, 0x02 and 0x03 give 14, which undoes the packing in setTaps_0770.
            return ((acCfg5 & 0x03) | ((acCfg6 & 0x03) << 2));
        }
        public static byte[] setTaps_0770(int coilMode, CoilTapSelectionEnum selCoilTaps, ChipVersion chipVersion)
        {
            byte[] value = new byte[4];
            byte[][] ct0770 = new byte[][] { new byte[] { 0, 7, 7, 0 }, new byte[] { 7, 0, 0, 7 }, new byte[] { 0, 0, 7, 7 }, new byte[] { 7, 7, 0, 0 } };
            // Chip versions at or below _0643B_ use a second table whose first two rows differ
            // from the default one.
            if (chipVersion <= ChipVersion._0643B_) ct0770 = new byte[][] { new byte[] { 0, 7, 0, 7 }, new byte[] { 7, 0, 7, 0 }, new byte[] { 0, 0, 7, 7 }, new byte[] { 7, 7, 0, 0 } };
            switch (coilMode)
            {
                case 0:
                case 1:
                case 10:
                case 11:
                case 14:
                case 15:
                    // selCoilTaps == 0 is the first enum member, C0_7; C7_0 takes the other row of
                    // the pair.
                    value = selCoilTaps == 0 ? ct0770[0] : ct0770[1];
                    break;
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 12:
                case 13:
                    value = selCoilTaps == 0 ? ct0770[2] : ct0770[3];
                    break;
                default: throw new AssistException($"Invalid coil mode ({coilMode}) for tap selection");
            }
            // Tap values fill bits 2–4 and 5–7 and the coil mode fills bits 0–1, so regsToCM can
            // mask the mode back out. For example, coilMode 5 with C0_7 on a newer chip picks row
            // {0,0,7,7}, giving acCfg5 = 1 and acCfg6 = 224+28+1 = 253.
            byte acCfg5 = (byte)((value[1] << 5) + (value[0] << 2) + (coilMode & 0x3));
            byte acCfg6 = (byte)((value[3] << 5) + (value[2] << 2) + ((coilMode >> 2) & 0x3));
            return new byte[] { acCfg5, acCfg6 };
        }
    }
}
