/*
 * Declares the enumerations the API shares: chip generations, voltages, result states, LUT formats
 * and option codes, configuration items and options, measurement modes, air-gap ranges,
 * configuration sources, abort reasons, chip version values and register addresses. Many members
 * carry a Description attribute with display text. Some enums give one value two names, and those
 * names compare equal.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace Quanorix.API.Definitions
{
    /// <summary>
    /// Members without explicit values run from V2 = 0 to V4B = 6 in declaration order, so
    /// comparing two versions by order follows generation.
    /// </summary>
    public enum ChipVersion
    {
        V2,
        V3A,
        V3B,
        V3C,
        V3D,
        V4A,
        V4B,
        // Chip family thresholds the code compares against: _0643B_ ends the V3B-and-older tap
        // order, KM1 and ICMicroPX21 start with the V4 generation.
        _0643B_ = V3B,
        /// <summary>
        /// KM1 and ICMicroPX21 both equal V4A (5), so converting 5 back to a name may give any of
        /// the three.
        /// </summary>
        KM1 = V4A,
        ICMicroPX21 = V4A
    }
    
    public enum VoltageEnum
    {
        V5 = 0,
        V3V3 = 1,
        
    }

    public enum ResultStatus
    {
        Success = 0,
        Failed = 1,
        Exception = 2,
        Warning = 3
    }

    public enum LutFileType
    {
        Angle=0,
        Decimal=1,
        Hexadecimal = 2 
    }

    public enum ConfigurationEnum
    {
        [Description("Orientation")]
        A,
        [Description("Max. speed")]
        BB,
        [Description("Resolution")]
        CC,
        [Description("LUT")]
        D,
        [Description("Voltage")]
        E

    }

    /// <summary>
    /// Values start at 3, so degrees = (value − 3) × 90; ORIENTATION_5 is 5, giving 180 deg. A
    /// default of 0 matches no member.
    /// </summary>
    public enum OrientationOptionEnum
    {
        [Description("0 deg")]
        ORIENTATION_3 = 0x3,
        [Description("90 deg")]
        ORIENTATION_4 = 0x4,
        [Description("180 deg")]
        ORIENTATION_5 = 0x5,
        [Description("270 deg")]
        ORIENTATION_6 = 0x6
    }


    /// <summary>
    /// Numbering starts at 1, so a default value of 0 is no named member.
    /// </summary>
    public enum TargetTypeEnum
    {
        [Description("um")]
        SCALE=1,
        [Description("°")]
        CODEWHEEL=2,
        [Description("°")]
        GEAR=3
    }

    public enum MeasurementModeEnum
    {
        [Description("Raw DAQ values are returned.")]
        DAQ,
        [Description("Polling counter values from interface board.")]
        NORMAL,
        [Description("Counter updates are triggered from encoder.")]
        TRIGGERED
    }
    public enum AirGapRangeEnum
    {
        UNKNOWN,
        R100UM,
        R300UM, 
        R500UM
    }
    /// <summary>
    /// Codes 0x04 to 0x06 repeat the air gaps of 0x01 to 0x03 with the sensor rotated 180°: AG300
    /// is 0x01, its rotated form 0x04. No member has 0x07.
    /// </summary>
    public enum LUTOptionCodeEnum
    {
        [Description("Not programmed")]
        NOT_PROGRAMMED = 0x00,
        [Description("LUT according scale, air gap 0.3mm")]
        ACCORDING_SCALE_AG300 = 0x01,
        [Description("LUT according scale, air gap 0.1mm")]
        ACCORDING_SCALE_AG100 = 0x02,
        [Description("LUT according scale, air gap 0.5mm")]
        ACCORDING_SCALE_AG500 = 0x03,
        [Description("LUT according scale, air gap 0.3mm, sensor 180° rotated with respect to codewheel")]
        ACCORDING_SCALE_ROT180_AG300 = 0x04,
        [Description("LUT according scale, air gap 0.1mm, sensor 180° rotated with respect to codewheel")]
        ACCORDING_SCALE_ROT180_AG100 = 0x05,
        [Description("LUT according scale, air gap 0.5mm, sensor 180° rotated with respect to codewheel")]
        ACCORDING_SCALE_ROT180_AG500 = 0x06,
        [Description("Custom LUT")]
        CUSTOM = 0x08,
        [Description("Default LUT")]
        DEFAULT = 0x09,
        [Description("Not defined")]
        NOT_DEFINED = 0xff
    }

    public enum ConfigurationLocation
    {
        UNDEFINED,
        RAM,
        OTP,
        FIRST_CHOICE,
        FILE
    }

    public enum TestAbortReasonEnum
    {
        NotAborted,
        LimitsNotMet,
        UserAbort,
        /// <summary>
        /// None is another name for NotAborted, so both match a default value of 0.
        /// </summary>
        None = NotAborted
    }

    /// <summary>
    /// Values the version register (GetVersion) reports for the chip families the tests accept.
    /// </summary>
    public enum ProductChipVersionEnum : ushort
    {
        CindyBlockA = 0x0A,
        Cindy = 0x0C,
        Zarax = 0x1A
    }

    /// <summary>
    /// RAM parameter addresses read or written by name.
    /// </summary>
    public enum AddressEnum : ushort
    {
        IO = 10
    }
}
