#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using galverex.StringExtensions;
using galverex.TypeConverters;

#endregion

namespace galverex.Units
{
    /// <summary>
    ///     Duration struct
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableTypeConverter<DurationUnitTypeConverter>))]
    public struct Duration : IUnit<Duration.Unit>
    {
        /// <summary>
        ///     Defines regular expression pattern string for floating point numbers
        /// </summary>
        private const string FloatRegExPattern = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?|NaN";

        /// <summary>
        ///     Scaling factors for each duration unit
        /// </summary>
        private static readonly Dictionary<Unit, double> _unitScalings;

        /// <summary>
        ///     Regex for parsing duration strings
        /// </summary>
        private static readonly Regex _stringToDurationRegex;

        /// <summary>
        ///     Default format for string conversion of duration values
        /// </summary>
        private static string _initialDefaultFormat = "{0} {1}";

        /// <summary>
        ///     Allowed duration units
        /// </summary>
        public enum Unit
        {
            /// <summary>
            ///     Seconds
            /// </summary>
            [Description("s")] sec,

            /// <summary>
            ///     Miliseconds
            /// </summary>
            [Description("ms")] msec,

            /// <summary>
            ///     Microseconds
            /// </summary>
            [Description("us")] usec,

            /// <summary>
            ///     Nanoseconds
            /// </summary>
            [Description("ns")] nsec,

            /// <summary>
            ///     Hours
            /// </summary>
            [Description("h")] hours,

            /// <summary>
            ///     Minutes
            /// </summary>
            [Description("m")] minutes,

            /// <summary>
            /// Days
            /// </summary>
            [Description("d")] days,

            /// <summary>
            /// Weeks
            /// </summary>
            [Description("w")] weeks

        }

        #region Constructors

        /// <summary>
        /// Builds the unit-factor table and the parse regex once per type; every constructor,
        /// indexer and parse below reads these static fields.
        /// </summary>
        static Duration()
        {
            // Each factor is how many of that unit make one second. ValueSI = value / factor and
            // this[unit] = ValueSI * factor, e.g. 1.5 ms -> 1.5 / 1e3 = 0.0015 s.
            _unitScalings = new Dictionary<Unit, double>();
            //Duration scaling factors
            _unitScalings.Add(Unit.sec, 1);
            _unitScalings.Add(Unit.msec, 1e3);
            _unitScalings.Add(Unit.usec, 1e6);
            _unitScalings.Add(Unit.nsec, 1e9);
            // Factors below one are for units longer than a second, e.g. 2 h -> 2 / (1/3600) =
            // 7200 s.
            _unitScalings.Add(Unit.hours, 1 / 3600.0);
            _unitScalings.Add(Unit.minutes, 1 / 60.0);
            _unitScalings.Add(Unit.days, 1 / (3600.0 * 24.0));
            _unitScalings.Add(Unit.weeks, 1 / (3600.0 * 24.0 * 7.0));
            var conversionStrings = new StringBuilder();
            // The unit alternation begins with the enum member names joined by "|"
            // ("sec|msec|..."), so "12 msec" parses through the Enum.Parse fallback below.
            conversionStrings.AppendRange(_unitScalings.Keys, "|");
            // These short forms and aliases are accepted on top of the enum names. A token added
            // here needs a matching case in the string operator's switch, or it reaches Enum.Parse
            // and fails there.
            conversionStrings.Append("|s|ms|us|ns|h|m|d|w|min|day|days|week|weeks");
            //initialize duration regular expression
            _stringToDurationRegex = new Regex(
                @"^(?<val>#f)\s*(?<unit>#u)?$"
                    .Replace("#f", FloatRegExPattern)
                    .Replace("#u", conversionStrings.ToString()),
                RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }

        /// <summary>
        ///     Creates a new duration struct
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="unit">Unit of value. Default is seconds.</param>
        public Duration(double value, Unit unit = Unit.sec)
        {
            // A default(Duration) skips this constructor and leaves _defaultFormat null, which is
            // why DefaultFormat falls back to _initialDefaultFormat.
            _defaultFormat = _initialDefaultFormat;
            // ValueSI is always stored in seconds. MeasurementUnit only decides which unit
            // ToString() shows.
            ValueSI = value / _unitScalings[unit];
            MeasurementUnit = unit;
        }

        #endregion

        #region Math-methods

        /// <summary>
        /// Returns a value indicating whether this instance is equal to a specified System.Object.
        /// </summary>
        /// <param name="obj">An System.Object or null.</param>
        /// <returns>true if obj and this instance are the same type and represent the same value; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // Equality uses only the value in seconds, so 1000 ms equals 1 s even though their
            // MeasurementUnit differs. With a non-Duration argument, double.Equals(object) is true
            // only for a boxed double that is equal.
            if (obj is Duration)
                return ValueSI.Equals(((Duration)obj).ValueSI);
            else
                return ValueSI.Equals(obj);
        }
        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // The hash comes from the same seconds value as Equals, so durations that are equal
            // hash alike whatever their display unit.
            return ValueSI.GetHashCode();
        }
        /// <summary>
        /// Compares this instance to a specified object and returns an indication of their relative values.
        /// </summary>
        /// <param name="obj">An System.Object or null.</param>
        /// <returns>A signed number indicating the relative values of this instance and the value parameter.</returns>
        public int CompareTo(object obj)
        {
            // Anything that is not a Duration goes to double.CompareTo(object). That returns 1 for
            // null, and throws ArgumentException for any object other than a boxed double.
            if (obj is Duration)
                return ValueSI.CompareTo(((Duration)obj).ValueSI);
            else
                return ValueSI.CompareTo(obj);
        }
        #endregion

        /// <summary>
        ///     Gets or sets the value of duration in the specified unit.
        /// </summary>
        /// <value>The value.</value>
        public double this[Unit unit]
        {
            // Reads the seconds value scaled into the requested unit, e.g. 90 s read in minutes ->
            // 90 * (1/60) = 1.5.
            get { return ValueSI * _unitScalings[unit]; }
            set
            {
                // Setting through the indexer also changes the display unit to the unit written.
                ValueSI = value / _unitScalings[unit];
                MeasurementUnit = unit;
            }
        }

        /// <summary>
        ///     Default format for string conversion of duration values
        /// </summary>
        private string _defaultFormat;

        /// <summary>
        ///     Default format for string conversion of duration values
        /// </summary>
        [Browsable(false)]
        public string DefaultFormat
        {
            // Null means either a default-constructed struct or an explicit null assignment; both
            // fall back to "{0} {1}".
            get { return _defaultFormat ?? _initialDefaultFormat; }
            set { _defaultFormat = value; }
        }

        /// <summary>
        /// The duration in seconds; it is the value behind equality, ordering and the double
        /// conversion.
        /// </summary>
        [Browsable(false)]
        public double ValueSI { get; set; }

        /// <summary>
        /// The unit used by ToString(). It has no effect on ValueSI.
        /// </summary>
        [Browsable(false)]
        public Unit MeasurementUnit { get; set; }

        /// <summary>
        /// NaN can come from a parsed "NaN" token or from the arithmetic that produced ValueSI.
        /// </summary>
        [Browsable(false)]
        public bool IsNan 
        { 
            get { return double.IsNaN(ValueSI); } 
        }

        /// <summary>
        ///     Performs an implicit conversion from <see cref="Duration" /> to <see cref="System.Double" />.
        /// </summary>
        /// <param name="m">The m.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator double(Duration m)
        {
            // Gives seconds, not the value in MeasurementUnit.
            return m.ValueSI;
        }


        /// <summary>
        ///     Gets the value from a string using the string conversion operator
        /// </summary>
        /// <param name="value">The string value</param>
        public void FromString(string value)
        {
            // Replaces this whole struct, including MeasurementUnit and the format, with the
            // parsed result. It throws ArgumentException for text that does not match.
            this = (Duration)value;
        }

        /// <summary>
        /// Performs a conversion from <see cref="Duration" /> to <see cref="System.TimeSpan" />.
        /// </summary>
        public static explicit operator TimeSpan(Duration value)
        {
            // Splits the seconds into whole days, hours, minutes, seconds and milliseconds,
            // subtracting each part in turn. Example: 90061.5 s -> 1 d, 1 h, 1 min, 1 s, 500 ms.
            // The milliseconds are rounded, so anything below half a millisecond is dropped.
            double remainingSeconds = value.ValueSI;
            // The int casts truncate toward zero, so a negative duration gives negative parts that
            // TimeSpan adds back together.
            int Days = (int)(remainingSeconds / (24 * 3600));
            remainingSeconds -= (Days * 3600 * 24);
            int Hours = (int)(remainingSeconds / 3600);
            remainingSeconds -= (Hours * 3600);
            int Minutes = (int)(remainingSeconds / 60);
            remainingSeconds -= Minutes * 60;
            int Seconds = (int)remainingSeconds;
            int Milliseconds = (int)Math.Round((remainingSeconds - Seconds) * 1000);
            return new TimeSpan(Days, Hours, Minutes, Seconds, Milliseconds);
        }

        /// <summary>
        /// A bare number is read as seconds.
        /// </summary>
        public static implicit operator Duration(double value)
        {
            return new Duration(value, Unit.sec);
        }
        public static implicit operator Duration(float value)
        {
            return new Duration(value, Unit.sec);
        }
        public static implicit operator Duration(int value)
        {
            return new Duration(value, Unit.sec);
        }
        public static implicit operator Duration(uint value)
        {
            return new Duration(value, Unit.sec);
        }
        public static implicit operator Duration(short value)
        {
            return new Duration(value, Unit.sec);
        }
        public static implicit operator Duration(ushort value)
        {
            return new Duration(value, Unit.sec);
        }
        public static implicit operator Duration(byte value)
        {
            return new Duration(value, Unit.sec);
        }
        public static implicit operator Duration(sbyte value)
        {
            return new Duration(value, Unit.sec);
        }

        /// <summary>
        /// TotalMilliseconds is used so that fractional milliseconds carry over, e.g. 1.5 s -&gt;
        /// 1500 ms -&gt; ValueSI 1.5.
        /// </summary>
        public static implicit operator Duration(TimeSpan value)
        {
            return new Duration(value.TotalMilliseconds, Unit.msec);
        }

        /// <summary>
        ///     Performs an implicit conversion from string to <see cref="Duration" />.
        /// </summary>
        /// <param name="value">Value as string. Examples: 1.4s, 12.3ms, 14m, 1.2, -12ns </param>
        /// <returns> The result of the conversion.</returns>
        public static implicit operator Duration(string value)
        {
            //parse string
            Match match = _stringToDurationRegex.Match(value.Trim());
            // The pattern is anchored at both ends, so trailing text or two units make the match
            // fail and fall through to the throw below.
            if (match.Success)
            {
                // Invariant culture, so "1.5" always uses a dot. A comma decimal does not match
                // the regex in the first place.
                var val = double.Parse(match.Groups["val"].Value, CultureInfo.InvariantCulture);
                Unit unit;
                // The regex ignores case, but these labels are compared case-sensitively, so input
                // such as "MS" goes to the default branch.
                switch (match.Groups["unit"].Value)
                {
                    case "h":
                        unit = Unit.hours;
                        break;
                    // A lone "m" means minutes here, not metres or milli.
                    case "m":
                    case "min":
                        unit = Unit.minutes;
                        break;
                    case "ms":
                        unit = Unit.msec;
                        break;
                    case "s":
                    // A number with no unit is read as seconds.
                    case "":
                        unit = Unit.sec;
                        break;
                    case "us":
                        unit = Unit.usec;
                        break;
                    case "ns":
                        unit = Unit.nsec;
                        break;
                    case "d":
                    case "days":
                    case "day":
                        unit = Unit.days;
                        break;
                    case "w":
                    case "weeks":
                    case "week":
                        unit = Unit.weeks;
                        break;
                    default:
                        // Handles enum names such as "msec" or "hours" without regard to case. Any
                        // other token throws from Enum.Parse.
                        unit = (Unit)Enum.Parse(typeof(Unit), match.Groups["unit"].Value, true);
                        break;
                }


                return new Duration(val, unit);
            }

            // Reached for null-free input that fails the anchored pattern. A null string throws
            // earlier, at Trim.
            throw (new ArgumentException("Input string has an invalid format", "value"));
        }

        #region To-methods

        /// <summary>
        /// Converts this duration to a string with the default format
        /// </summary>
        public override string ToString()
        {
            // Shows the value in the unit it was last given in, using DefaultFormat.
            return ToString(MeasurementUnit);
        }

        /// <summary>
        /// Converts this duration to a string with a specified unit
        /// </summary>
        public string ToString(Unit unit)
        {
            return ToString(DefaultFormat, unit);
        }


        /// <summary>
        /// Converts this <see cref="Duration" /> to a string.
        /// </summary>
        /// <param name="format">The format string.
        ///     use format pattern {0}, {1} as placeholders for the value and unit:
        ///     e.g.: Console.WriteLine(duration.ToString("{0}, {1}"))
        /// </param>
        /// <param name="unit">
        ///     The conversion unit.
        /// </param>
        /// <returns>
        /// A <see cref="System.String" /> that represents this duration.
        /// </returns>
        public string ToString(string format, Unit unit)
        {
            // {0} receives the value in the chosen unit and {1} the enum member name, so the
            // default format gives text like "1.5 msec", which the parser accepts again.
            return !IsNan ? string.Format(CultureInfo.InvariantCulture, format, this[unit], unit) : "NaN";
        }
        #endregion
    }
    /// <summary>
    /// Property-editor converter; it parses and prints through Duration's own string operator and
    /// ToString.
    /// </summary>
    public class DurationUnitTypeConverter : TypeConverters.TypeConverter
    {
        public DurationUnitTypeConverter() : base(typeof(Duration), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            return (Duration)value;
        }

        public override string ConvertToString(object obj)
        {
            // Formats with the value's MeasurementUnit; any other type throws.
            if (obj is Duration)
                return obj.ToString();
            else
                throw new ArgumentException(obj + " is not a valid Duration");
        }
    }

}
