using System;
using System.Collections.Generic;
using System.Linq;
using Quanorix.API.Product;

namespace Quanorix.API.Definitions
{
    /// <summary>
    /// Standard LUTs are the LUTOptionCodeEnum members named ACCORDING_SCALE_*. Each name is also
    /// the Targets column holding that LUT's text, and it encodes the air gap (AGnnn, in um) and
    /// whether the sensor is 180° rotated (ROT180).
    /// </summary>
    public static class StdLutDefinitions
    {
        private const string PREFIX = "ACCORDING_SCALE";

        public static IEnumerable<string> Names
        {
            get { return Enum.GetNames(typeof(LUTOptionCodeEnum)).Where(n => n.StartsWith(PREFIX)); }
        }

        /// <summary>
        /// AG100, AG300 and AG500 give their range; any other name gives UNKNOWN.
        /// </summary>
        public static AirGapRangeEnum GetAirGapRange(string name)
        {
            if (name.EndsWith("AG100")) return AirGapRangeEnum.R100UM;
            if (name.EndsWith("AG300")) return AirGapRangeEnum.R300UM;
            if (name.EndsWith("AG500")) return AirGapRangeEnum.R500UM;
            return AirGapRangeEnum.UNKNOWN;
        }

        public static bool IsRot180(string name)
        {
            return name.Contains("ROT180");
        }

        /// <summary>
        /// The option whose code and number are the enum value, described by the enum's text.
        /// Throws ArgumentException for a name that is not a LUTOptionCodeEnum member.
        /// </summary>
        public static LUTOption GetLutOption(string name)
        {
            var code = (LUTOptionCodeEnum)Enum.Parse(typeof(LUTOptionCodeEnum), name);
            return new LUTOption((byte)code) { Description = code.GetDescription() };
        }
    }
}
