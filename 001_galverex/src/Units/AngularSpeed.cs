/*
 * Represents angular speed as a struct that keeps its value in rad/s (ValueSI) and the unit last
 * used to set it (MeasurementUnit). A static table of units per rad/s drives all conversions:
 * inputs are divided by a unit's factor and read-outs multiplied by it. A regex built once in the
 * static constructor parses text such as "90 °/s" or "2 rad/s", and ToString prints the unit's
 * description text. The type converter at the end reuses that parser and ToString for text
 * conversion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using galverex.Extensions;
using galverex.StringExtensions;
using galverex.TypeConverters;
using static galverex.Utilities;

namespace galverex.Units
{
    /// <summary>
    /// Equality, hashing and ordering compare only the rad/s value.
    /// </summary>
    [TypeConverter(typeof(ExpandableTypeConverter<AngularSpeedUnitTypeConverter>))]
    [Serializable()]
    public struct AngularSpeed : IUnit<AngularSpeed.Unit>, IComparable
    {
        /// <summary>
        /// The Description symbols and the member names are both accepted by the parser; the extra
        /// "°/s" spelling maps to deg_per_sec.
        /// </summary>
        public enum Unit
        {
            [Description("rad/s")]
            rad_per_sec,
            [Description("mrad/s")]
            mrad_per_sec,
            [Description("urad/s")]
            urad_per_sec      ,
            [Description("deg/s")]
            deg_per_sec      
        }
        /// <summary>
        /// Example factors: 180 deg/s is 180 / 57.2958 ≈ 3.1416 rad/s, and 1 rad/s reads back as
        /// 1000 mrad/s.
        /// </summary>
        private static readonly Dictionary<Unit, double> _unitScalings;

        /// <summary>
        /// Runs once before first use, so constructors and parsing always find the table and regex
        /// ready.
        /// </summary>
        static AngularSpeed()
        {
            _unitScalings = new Dictionary<Unit, double>();
            _unitScalings.Add(Unit.rad_per_sec, 1);
            _unitScalings.Add(Unit.deg_per_sec, 360 / (2 * Math.PI)); // 1 / (2π/360)
            _unitScalings.Add(Unit.mrad_per_sec, 1000);
            _unitScalings.Add(Unit.urad_per_sec, 1000000);

            StringBuilder unitString = new StringBuilder();
            unitString.AppendRange(_unitScalings.Keys, "|");
            // Adds symbol spellings as further alternatives after the key list. The switch in the
            // string operator maps each of them.
            unitString.Append("|rad/s|mrad/s|urad/s|deg/s|°/s");
            // Each match is the whole trimmed string: a number, which may be NaN, then optional
            // whitespace and an optional unit.
            _stringToAngularSpeedRegex = new Regex("^(?<val>#f)\\s*(?<unit>#u)?$".Replace("#f", FloatRegEx).Replace("#u", unitString.ToString()),
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        private const string FloatRegEx = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?|NaN";

        /// <summary>
        /// Divides by the unit's factor. Example: new AngularSpeed(500, Unit.mrad_per_sec) stores
        /// 0.5 rad/s.
        /// </summary>
        public AngularSpeed(double value, Unit unit = Unit.rad_per_sec)
        {
            ValueSI = value / _unitScalings[unit];
            MeasurementUnit = unit;
        }

        /// <summary>
        /// Reading leaves MeasurementUnit unchanged, while writing sets both the SI value and the
        /// unit.
        /// </summary>
        public double this[Unit unit]
        {
            get { return ValueSI * _unitScalings[unit]; }
            set 
            { 
                ValueSI = value / _unitScalings[unit]; 
                MeasurementUnit = unit; 
            }
        }

        [Browsable(false)]
        public Unit MeasurementUnit { get; set; }
        [Browsable(false)]
        public double ValueSI { get; set; }
        [Browsable(false)]
        public bool IsNan { get { return double.IsNaN(this.ValueSI); } }

        /// <summary>
        /// Returns rad/s regardless of display unit. A bare double converted the other way is read
        /// as rad/s.
        /// </summary>
        public static implicit operator double(AngularSpeed m)
        {
            return m.ValueSI;
        }

        public static implicit operator AngularSpeed(double value)
        {
            return new AngularSpeed(value);
        }

        /// <summary>
        /// Assigns a parsed value over this struct; on a copy, only the copy changes.
        /// </summary>
        public void FromString(string value)
        {
            this = (AngularSpeed)value;
        }

        static readonly Regex _stringToAngularSpeedRegex;
	
        /// <summary>
        /// Null throws NullReferenceException at Trim, and unmatched text throws ArgumentException.
        /// The number uses the invariant culture, so a dot is the only decimal separator.
        /// </summary>
        public static implicit operator AngularSpeed(string value)
        {
            Match match = _stringToAngularSpeedRegex.Match(value.Trim());
            if (match.Success)
            {
                double val = double.Parse(match.Groups["val"].Value, CultureInfo.InvariantCulture);

                AngularSpeed.Unit unit;
                // A bare number is read in rad/s.
                switch (match.Groups["unit"].Value)
                {
                    case "":
                    case "rad/s":
                        unit = AngularSpeed.Unit.rad_per_sec;
                        break;
                    case "mrad/s":
                        unit = AngularSpeed.Unit.mrad_per_sec;
                        break;
                    case "urad/s":
                        unit = AngularSpeed.Unit.urad_per_sec;
                        break;
                    case "°/s":
                    case "deg/s":
                        unit = AngularSpeed.Unit.deg_per_sec;
                        break;
                    // Handles enum member names such as "deg_per_sec", which Enum.Parse resolves
                    // with case ignored.
                    default:
                        unit = (AngularSpeed.Unit)Enum.Parse(typeof(AngularSpeed.Unit), match.Groups["unit"].Value, true);
                        break;
                }

                return new AngularSpeed(val, unit);
            }

            throw new ArgumentException("Input string has an invalid format", "value");
        }

        /// <summary>
        /// Compares and checks for equality. This is semantic (e.g. 1mm == 1000um)
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Besides another AngularSpeed, only a boxed double equal to the rad/s value is equal.
            // NaN counts as equal to NaN.
            if (obj is AngularSpeed) return this.ValueSI.Equals(((AngularSpeed)obj).ValueSI);
            return this.ValueSI.Equals(obj);
        }

        /// <summary>
        /// returns a hashcode. this is semantic (e.g. 1mm == 1000um)
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return ValueSI.GetHashCode();
        }

        /// <summary>
        /// Compares to. This is semantic (e.g. 1mm == 1000um)
        /// </summary>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // Anything other than an AngularSpeed, a boxed double or null makes double.CompareTo
            // throw ArgumentException.
            if (obj is AngularSpeed) return this.ValueSI.CompareTo(((AngularSpeed)obj).ValueSI);
            return this.ValueSI.CompareTo(obj);
        }

        public override string ToString()
        {
            return ToString(MeasurementUnit);
        }

        public string ToString(Unit unit)
        {
            return ToString("{0} {1}", unit);
        }
		
        public string ToString(string format, Unit unit)
        {
            // NaN is written as "NaN" without a unit, which parses back as NaN rad/s. Otherwise
            // {0} gets the value in the chosen unit and {1} the text ToDescriptionString returns
            // for it.
            if (IsNan) return "NaN";
            else return String.Format(CultureInfo.InvariantCulture, format, this[unit], unit.ToDescriptionString());
        }
    }

    /// <summary>
    /// Text in goes through the implicit string operator and text out through ToString.
    /// Non-AngularSpeed objects throw ArgumentException.
    /// </summary>
    public class AngularSpeedUnitTypeConverter : galverex.TypeConverters.TypeConverter
    {
        public AngularSpeedUnitTypeConverter() : base(typeof(AngularSpeed), galverex.TypeConverters.TypeConverter.NamingConvention.Name) { }

        public override object ConvertFromString(string value)
        {
            return (AngularSpeed)value;
        }

        public override string ConvertToString(object obj)
        {
            if (obj is AngularSpeed) return obj.ToString();
            throw new ArgumentException(obj?.ToString() + " is not a valid AngularSpeed");
        }
    }
}
