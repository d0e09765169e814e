using System;

namespace Quanorix.API.Definitions
{
    /// <summary>
    /// Application-wide switches, chip version codes and the supply windows SupplyResult checks
    /// against. Voltages are in volts, currents in milliamperes.
    /// </summary>
    public static class GlobalDefinitions
    {
        /// <summary>
        /// True in the panel test application; the limit file reader then maps test names to its
        /// test classes.
        /// </summary>
        public static bool IsPanelTestSW { get; set; } = false;

        public const double VDD2V_MIN_VOLTAGE = 1.9;
        public const double VDD2V_MAX_VOLTAGE = 2.1;
        public const double VDD3V_MIN_VOLTAGE = 2.9;
        public const double VDD3V_MAX_VOLTAGE = 3.1;
        public const double VDD3V3_MIN_VOLTAGE = 3.15;
        public const double VDD3V3_MAX_VOLTAGE = 3.45;
        public const double VDD5V_MIN_VOLTAGE = 4.75;
        public const double VDD5V_MAX_VOLTAGE = 5.25;
        public const double MIN_CURRENT = 0.5;
        public const double MAX_CURRENT = 50.0;

        /// <summary>
        /// Revision code the chip reports at address 122: the version name read as hex digits,
        /// e.g. V3C gives 0x3C and V2 gives 0x20.
        /// </summary>
        public static byte ChipVersionCode(ChipVersion version)
        {
            switch (version)
            {
                case ChipVersion.V2: return 0x20;
                case ChipVersion.V3A: return 0x3A;
                case ChipVersion.V3B: return 0x3B;
                case ChipVersion.V3C: return 0x3C;
                case ChipVersion.V3D: return 0x3D;
                case ChipVersion.V4A: return 0x4A;
                case ChipVersion.V4B: return 0x4B;
                default: throw new ArgumentOutOfRangeException(nameof(version));
            }
        }
    }
}
