/*
 * Represents an angle as a struct that keeps its value in radians (ValueSI) plus the unit last
 * used to set it (MeasurementUnit). A static factor table turns each input into radians by
 * division and each read-out into another unit by multiplication. Text such as "25.4 °" or "0.5
 * mrad" is parsed through a regex compiled in the static constructor. ToString prints the enum
 * member name as the unit, which the parser accepts back. Implicit conversions from double and the
 * listed integer and float types read a bare number as radians.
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
    /// Equality, hashing and ordering use the radian value only, so the display unit never affects
    /// them.
    /// </summary>
    [TypeConverter(typeof(ExpandableTypeConverter<AngleUnitTypeConverter>))]
    [Serializable()]
    public struct Angle : IUnit<Angle.Unit>, IComparable
    {
        public enum Unit
        {
            rad,
            mrad,
            urad,
            nrad,
            deg
        }
        /// <summary>
        /// Holds units per radian. For deg the factor is 360 / (2π) ≈ 57.2958, computed in double
        /// because 2 * Math.PI is a double. So 90 degrees becomes 90 / 57.2958 ≈ 1.5708 rad.
        /// </summary>
        private static readonly Dictionary<Unit, double> _unitScalings;

        /// <summary>
        /// Runs once before first use, so the table and regex exist before any constructor or parse
        /// needs them.
        /// </summary>
        static Angle()
        {
            _unitScalings = new Dictionary<Unit, double>();
            _unitScalings.Add(Unit.rad, 1);
            _unitScalings.Add(Unit.deg, 360 / (2 * Math.PI)); // 1 / (2*π/360)
            _unitScalings.Add(Unit.mrad, 1000);
            _unitScalings.Add(Unit.urad, 1000000);
            _unitScalings.Add(Unit.nrad, 1000000000);

            StringBuilder unitString = new StringBuilder();
            unitString.AppendRange(_unitScalings.Keys, "|");
            // The degree sign is added as a further alternative, and the parser's switch maps it
            // to deg.
            unitString.Append("|°");
            // val takes the float pattern, including bare NaN, and the unit group is optional. The
            // anchors demand that the whole trimmed string match.
            _stringToAngleRegex = new Regex("^(?<val>#f)\\s*(?<unit>#u)?$".Replace("#f", FloatRegEx).Replace("#u", unitString.ToString()),
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        private const string FloatRegEx = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?|NaN";

        /// <summary>
        /// Example: new Angle(180, Unit.deg) stores 180 / 57.2958 ≈ 3.1416 rad and keeps deg for
        /// display.
        /// </summary>
        public Angle(double value, Unit unit = Unit.rad)
        {
            ValueSI = value / _unitScalings[unit];
            MeasurementUnit = unit;
        }

        /// <summary>
        /// Getting converts without changing MeasurementUnit, while setting replaces both the value
        /// and the unit.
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
        public double ValueSI { get; set; }
        [Browsable(false)]
        public Unit MeasurementUnit { get; set; }
        [Browsable(false)]
        public bool IsNan { get { return double.IsNaN(this.ValueSI); } }

        /// <summary>
        /// Gives radians whatever the display unit is.
        /// </summary>
        public static implicit operator double(Angle m)
        {
            return m.ValueSI;
        }

        public static implicit operator Angle(double value)
        {
            return new Angle(value);
        }

        /// <summary>
        /// Each of these widens the number to double and reads it as radians. long and ulong values
        /// above 2^53 round to the nearest double.
        /// </summary>
        public static implicit operator Angle(float value)
        {
            return new Angle(value);
        }

        public static implicit operator Angle(int value)
        {
            return new Angle(value);
        }

        public static implicit operator Angle(uint value)
        {
            return new Angle(value);
        }

        public static implicit operator Angle(short value)
        {
            return new Angle(value);
        }

        public static implicit operator Angle(ushort value)
        {
            return new Angle(value);
        }

        public static implicit operator Angle(long value)
        {
            return new Angle(value);
        }

        public static implicit operator Angle(ulong value)
        {
            return new Angle(value);
        }

        /// <summary>
        /// Overwrites this struct in place with the parsed value. On a copy, only the copy changes.
        /// </summary>
        public void FromString(string value)
        {
            this = (Angle)value;
        }

        static readonly Regex _stringToAngleRegex;

        /// <summary>
        /// allows direct asizgnment from string e.g. Angle d = "25.4 °";
        /// </summary>
        /// <param name="value"></param>
        public static implicit operator Angle(string value)
        {
            // A null input throws NullReferenceException at Trim, and input the regex rejects ends
            // in the ArgumentException below. The number is parsed with the invariant culture, so
            // only a dot works as the separator.
            Match match = _stringToAngleRegex.Match(value.Trim());
            if (match.Success)
            {
                double val = double.Parse(match.Groups["val"].Value, CultureInfo.InvariantCulture);

                Angle.Unit unit;
                // No unit means radians. Any named unit reaches Enum.Parse with ignoreCase, so
                // "DEG" and "mrad" both resolve.
                switch (match.Groups["unit"].Value.Trim())
                {
                    case "°":
                        unit = Angle.Unit.deg;
                        break;
                    case "":
                        unit = Angle.Unit.rad;
                        break;
                    default:
                        unit = (Angle.Unit)Enum.Parse(typeof(Angle.Unit), match.Groups["unit"].Value, true);
                        break;
                }

                return new Angle(val, unit);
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
            // A non-Angle argument only matches a boxed double equal to the radian value. NaN
            // equals NaN here.
            if (obj is Angle) return this.ValueSI.Equals(((Angle)obj).ValueSI);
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
            // Throws ArgumentException for an argument that is neither an Angle nor a boxed
            // double, and returns a positive value for null.
            if (obj is Angle) return this.ValueSI.CompareTo(((Angle)obj).ValueSI);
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
            // This prints the enum member itself, so a value shown in deg ends in " deg" rather
            // than the degree sign; both forms parse back.
            if (IsNan) return "NaN";
            else return String.Format(CultureInfo.InvariantCulture, format, this[unit], unit);
        }
    }

    /// <summary>
    /// Parses through the implicit string operator and formats through ToString in the stored unit.
    /// Anything other than an Angle, including null, throws ArgumentException.
    /// </summary>
    public class AngleUnitTypeConverter : galverex.TypeConverters.TypeConverter
    {
        public AngleUnitTypeConverter() : base(typeof(Angle), galverex.TypeConverters.TypeConverter.NamingConvention.Name) { }

        public override object ConvertFromString(string value)
        {
            return (Angle)value;
        }

        public override string ConvertToString(object obj)
        {
            if (obj is Angle) return obj.ToString();
            throw new ArgumentException(obj?.ToString() + " is not a valid Angle");
        }
    }
}
