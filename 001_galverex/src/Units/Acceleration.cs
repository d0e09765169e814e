/*
 * Represents an acceleration as a struct that keeps its magnitude in m/s^2 (ValueSI) together with
 * the unit it was last given in (MeasurementUnit). A static table of per-unit factors drives every
 * conversion: the constructor and the indexer setter divide by the factor, and the indexer getter
 * multiplies by it. Strings such as "9.81 m/s^2" or "1 g" are parsed through a regex built once in
 * the static constructor. ToString writes the value back in the stored unit, so the type converter
 * at the end can move values to and from text in both directions.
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
    /// Equality, hashing and ordering use ValueSI only, so two values entered in different units
    /// count as equal when their m/s^2 doubles are exactly equal.
    /// </summary>
    [TypeConverter(typeof(ExpandableTypeConverter<AccelerationUnitTypeConverter>))]
    [Serializable()]
    public struct Acceleration : IUnit<Acceleration.Unit>, IComparable
    {
        /// <summary>
        /// Each member's Description is the symbol the string parser maps in its switch; member
        /// names are resolved by Enum.Parse in its default branch.
        /// </summary>
        public enum Unit
        {
            [Description("m/s^2")]
            m_per_secSquared,
            [Description("km/h^2")]
            km_per_hSquared,
            [Description("mm/s^2")]
            mm_per_secSquared,
            [Description("um/s^2")]
            um_per_secSquared,
            [Description("nm/s^2")]
            nm_per_secSquared,
            [Description("m/h^2")]
            m_per_hSquared,
            [Description("g")]
            g
        }
        /// <summary>
        /// Holds how many of each unit make 1 m/s^2. Example: 1 m/s^2 is 3600 * 3600 = 12,960,000
        /// m/h^2, which is 12,960 km/h^2. The g entry is the inverse of standard gravity, so 1 g is
        /// stored as 9.80665 m/s^2.
        /// </summary>
        private static readonly Dictionary<Unit, double> _unitScalings;

        /// <summary>
        /// Runs once before the type is first used, so the table and the regex exist before any
        /// constructor, indexer or string conversion reads them. A unit missing from the table
        /// would make those lookups throw KeyNotFoundException.
        /// </summary>
        static Acceleration()
        {
            _unitScalings = new Dictionary<Unit, double>();
            _unitScalings.Add(Unit.m_per_secSquared, 1);
            _unitScalings.Add(Unit.km_per_hSquared, 12960.0);
            _unitScalings.Add(Unit.m_per_hSquared, 12960.0 * 1000);
            _unitScalings.Add(Unit.mm_per_secSquared, 1000);
            _unitScalings.Add(Unit.nm_per_secSquared, 1000000000);
            _unitScalings.Add(Unit.um_per_secSquared, 1000000);
            _unitScalings.Add(Unit.g, 1 / 9.806650);

            StringBuilder unitString = new StringBuilder();
            unitString.AppendRange(_unitScalings.Keys, "|");
            // The carets are escaped so the regex reads them literally. The leading bar joins
            // these symbols to the alternatives written for the keys.
            unitString.Append("|m/s\\^2|km/h\\^2|mm/s\\^2|um/s\\^2|nm/s\\^2|m/h\\^2|g");
            // Both placeholders are replaced before compiling: val takes the float pattern, which
            // also accepts the bare word NaN, and the optional unit group takes the alternation.
            // Optional whitespace may separate the two, and the anchors force the whole trimmed
            // input to match.
            _stringToAccelerationRegex = new Regex("^(?<val>#f)\\s*(?<unit>#u)?$".Replace("#f", FloatRegEx).Replace("#u", unitString.ToString()),
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        private const string FloatRegEx = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?|NaN";

        /// <summary>
        /// Converts to SI at once. Example: new Acceleration(25920, Unit.km_per_hSquared) stores
        /// 25920 / 12960 = 2 m/s^2 and remembers km/h^2 for display.
        /// </summary>
        public Acceleration(double value, Unit unit = Unit.m_per_secSquared)
        {
            ValueSI = value / _unitScalings[unit];
            MeasurementUnit = unit;
        }

        /// <summary>
        /// Reading in any unit leaves the stored unit alone. Setting through the indexer replaces
        /// the value and also switches MeasurementUnit to that unit.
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
        /// Yields the m/s^2 value whatever the display unit is. The reverse conversion below reads
        /// a bare double as m/s^2.
        /// </summary>
        public static implicit operator double(Acceleration m)
        {
            return m.ValueSI;
        }

        public static implicit operator Acceleration(double value)
        {
            return new Acceleration(value);
        }

        /// <summary>
        /// Replaces the whole struct through this, which C# allows for structs. Called on a copy,
        /// only that copy changes.
        /// </summary>
        public void FromString(string value)
        {
            this = (Acceleration)value;
        }

        static readonly Regex _stringToAccelerationRegex;
	
        /// <summary>
        /// Trims, matches, then parses the number with the invariant culture, so the decimal
        /// separator is always a dot. A null string throws NullReferenceException at Trim, and text
        /// the regex rejects ends in ArgumentException. Example: " 1 g " gives val 1 and unit g,
        /// stored as 9.80665 m/s^2.
        /// </summary>
        public static implicit operator Acceleration(string value)
        {
            Match match = _stringToAccelerationRegex.Match(value.Trim());
            if (match.Success)
            {
                double val = double.Parse(match.Groups["val"].Value, CultureInfo.InvariantCulture);

                Acceleration.Unit unit;
                switch (match.Groups["unit"].Value)
                {
                    // An empty group value means no unit was written, which selects m/s^2.
                    case "":
                    case "m/s^2":
                        unit = Acceleration.Unit.m_per_secSquared;
                        break;
                    case "km/h^2":
                        unit = Acceleration.Unit.km_per_hSquared;
                        break;
                    case "m/h^2":
                        unit = Acceleration.Unit.m_per_hSquared;
                        break;
                    case "mm/s^2":
                        unit = Acceleration.Unit.mm_per_secSquared;
                        break;
                    case "um/s^2":
                        unit = Acceleration.Unit.um_per_secSquared;
                        break;
                    case "nm/s^2":
                        unit = Acceleration.Unit.nm_per_secSquared;
                        break;
                    case "g":
                        unit = Acceleration.Unit.g;
                        break;
                    // Reached for enum member names, which Enum.Parse resolves while ignoring
                    // case, so "G" or "KM_PER_HSQUARED" both work.
                    default:
                        unit = (Acceleration.Unit)Enum.Parse(typeof(Acceleration.Unit), match.Groups["unit"].Value, true);
                        break;
                }

                return new Acceleration(val, unit);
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
            // A non-Acceleration argument goes to double.Equals(object), which is true only for a
            // boxed double of the same value. So a raw SI double can equal an Acceleration, and
            // NaN equals NaN.
            if (obj is Acceleration) return this.ValueSI.Equals(((Acceleration)obj).ValueSI);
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
            // double.CompareTo(object) returns a positive value for null and throws
            // ArgumentException for anything that is neither an Acceleration nor a boxed double.
            if (obj is Acceleration) return this.ValueSI.CompareTo(((Acceleration)obj).ValueSI);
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
            // NaN prints as "NaN" alone, which the parser reads back as NaN in m/s^2. Otherwise
            // the format receives the value in the requested unit as {0} and the text
            // ToDescriptionString gives for the unit as {1}.
            if (IsNan) return "NaN";
            else return String.Format(CultureInfo.InvariantCulture, format, this[unit], unit.ToDescriptionString());
        }
    }

    /// <summary>
    /// Delegates to the struct in both directions. Parsing goes through the implicit string
    /// operator, so malformed text throws ArgumentException, and formatting uses ToString in the
    /// stored unit. Null or a foreign object is rejected, and for null the message begins with an
    /// empty string.
    /// </summary>
    public class AccelerationUnitTypeConverter : galverex.TypeConverters.TypeConverter
    {
        public AccelerationUnitTypeConverter() : base(typeof(Acceleration), galverex.TypeConverters.TypeConverter.NamingConvention.Name) { }

        public override object ConvertFromString(string value)
        {
            return (Acceleration)value;
        }

        public override string ConvertToString(object obj)
        {
            if (obj is Acceleration) return obj.ToString();
            throw new ArgumentException(obj?.ToString() + " is not a valid Acceleration");
        }
    }
}
