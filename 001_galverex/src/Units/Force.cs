using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using galverex.StringExtensions;
using galverex.TypeConverters;

namespace galverex.Units
{
    /// <summary>
    ///     Force struct
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableTypeConverter<ForceUnitTypeConverter>))]
    public struct Force : IUnit<Force.Unit>
    {
        /// <summary>
        /// Matches a signed decimal number with an optional exponent, or the literal NaN. The group
        /// it fills is read with the invariant culture.
        /// </summary>
        private const string FloatRegEx = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?|NaN";

        /// <summary>
        ///     Allowed force units
        /// </summary>
        public enum Unit
        {
            /// <summary>
            /// Member names double as the accepted unit text in parsing and as the unit printed by
            /// ToString.
            /// </summary>
            N,
            mN,
            uN,
        }

        /// <summary>
        ///     Scaling factors for each force unit
        /// </summary>
        private static Dictionary<Unit, double> _unitScalings;

        /// <summary>
        ///     Regex for parsing force strings
        /// </summary>
        private static Regex _stringToForceRegex;

        #region Constructors

        /// <summary>
        /// Builds the unit factors and the parse regex once; the unit alternation is just the enum
        /// names ("N|mN|uN").
        /// </summary>
        static Force()
        {
            _unitScalings = new Dictionary<Unit, double>();
            //force scaling factors
            _unitScalings.Add(Unit.N, 1);
            // The factor is units per newton: 14 mN -> 14 / 1e3 = 0.014 N.
            _unitScalings.Add(Unit.mN, 1e3);
            _unitScalings.Add(Unit.uN, 1e6);
            var conversionStrings = new StringBuilder();
            conversionStrings.AppendRange(_unitScalings.Keys, "|");
            //initialize force regular expression
            _stringToForceRegex = new Regex(
                @"^(?<val>#f)\s*(?<unit>#u)?$"
                    .Replace("#f", FloatRegEx)
                    .Replace("#u", conversionStrings.ToString()),
                RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }


        /// <summary>
        ///     Creates a new force struct
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="unit">Unit of force. Default is Newton.</param>
        public Force(double value, Unit unit = Unit.N)
        {
            //create force value in Newton
            Value = value / _unitScalings[unit];
            //store measurement unit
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
            // Compares newtons only, so 1000 mN equals 1 N. A non-Force argument is equal only if
            // it is a boxed double of the same value.
            if (obj is Force)
                return Value.Equals(((Force)obj).Value);
            else
                return Value.Equals(obj);
        }
        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // Hash of the newton value, consistent with Equals.
            return Value.GetHashCode();
        }
        /// <summary>
        /// Compares this instance to a specified object and returns an indication of their relative values.
        /// </summary>
        /// <param name="obj">An System.Object or null.</param>
        /// <returns>A signed number indicating the relative values of this instance and the value parameter.</returns>
        public int CompareTo(object obj)
        {
            // For non-Force input, double.CompareTo(object) returns 1 for null and throws for
            // types other than double.
            if (obj is Force)
            {
                Force f = (Force)obj;
                return Value.CompareTo(f.Value);
            }
            else
                return Value.CompareTo(obj);
        }
        #endregion

        /// <summary>
        ///     Gets or sets the value of force in the specified unit.
        /// </summary>
        /// <value>The value.</value>
        public double this[Unit unit]
        {
            // Newtons scaled into the requested unit, e.g. 0.002 N in mN -> 2.
            get { return Value * _unitScalings[unit]; }
            set
            {
                // The setter also switches the display unit.
                Value = value / _unitScalings[unit];
                MeasurementUnit = unit;
            }
        }

        /// <summary>
        /// Display unit for ToString only; Value is always in newtons.
        /// </summary>
        [Browsable(false)]
        public Unit MeasurementUnit { get; set; }

        /// <summary>
        /// ValueSI is an alias of Value, so both always hold the same newton figure.
        /// </summary>
        [Browsable(false)]
        public double ValueSI
        {
            get { return Value; }
            set { Value = value; }
        }

        
        [Browsable(false)]
        public bool IsNan 
        { 
            get { return double.IsNaN(Value); }
        }

        /// <summary>
        /// The force in newtons.
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        ///     Performs an implicit conversion from <see cref="Force" /> to <see cref="double" />.
        /// </summary>
        /// <param name="m">The force.</param>
        /// <returns>The result of the conversion in Newton.</returns>
        public static implicit operator double(Force m)
        {
            // Gives newtons regardless of MeasurementUnit.
            return m.Value;
        }

        /// <summary>
        ///     Performs an implicit conversion from <see cref="double" /> to <see cref="Force" />.
        /// </summary>
        /// <returns>A new force with the given value in Newton.</returns>
        public static implicit operator Force(double value)
        {
            // A bare number is taken as newtons.
            return new Force(value);
        }

        /// <summary>
        /// Gets the value from a string.
        /// </summary>
        /// <param name="value">The value as string. (Example: 0.1 N)</param>
        public void FromString(string value)
        {
            // Overwrites the whole struct with the parsed value and unit.
            this = (Force)value;
        }

        /// <summary>
        ///     Performs an implicit conversion from string to <see cref="Force" />.
        /// </summary>
        /// <param name="value">Value as string. Examples: 1.4N, 12.3uN, 14mN, 1.2, -12mN </param>
        /// <returns> The result of the conversion.</returns>
        public static implicit operator Force(string value)
        {
            // Whitespace around the input is removed before matching; a null input throws at Trim.
            Match match = _stringToForceRegex.Match(value.Trim());
            if (match.Success)
            {
                var val = double.Parse(match.Groups["val"].Value, CultureInfo.InvariantCulture);
                Unit unit;

                // Only an empty unit is handled here; every other token is resolved by a
                // case-insensitive Enum.Parse, so "mn" gives mN.
                switch (match.Groups["unit"].Value.Trim())
                {
                    // A number without a unit means newtons.
                    case "":
                        unit = Unit.N;
                        break;
                    default:
                        unit = (Unit)Enum.Parse(typeof(Unit), match.Groups["unit"].Value, true);
                        break;
                }

                return new Force(val, unit);
            }

            // Input that does not match the anchored pattern ends here.
            throw (new ArgumentException("Input string has an invalid format", "value"));
        }


        #region To-methods

        /// <summary>
        /// Converts this force to a string with the default format
        /// </summary>
        public override string ToString()
        {
            // Prints in the last-used unit, e.g. "14 mN".
            return ToString(MeasurementUnit);
        }

        /// <summary>
        /// Converts this force to a string with a specified unit
        /// </summary>
        public string ToString(Unit unit)
        {
            return ToString("{0} {1}", unit);
        }


        /// <summary>
        /// Converts this <see cref="Force" /> to a string.
        /// </summary>
        /// <param name="format">The format string.
        ///     use format pattern {0}, {1} as placeholders for the value and unit:
        ///     e.g.: Console.WriteLine(force.ToString("{0} {1}"))
        /// </param>
        /// <param name="unit">
        ///     The conversion unit.
        /// </param>
        /// <returns>
        /// A <see cref="System.String" /> that represents this force.
        /// </returns>
        public string ToString(string format, Unit unit)
        {
            // NaN is printed as "NaN", which the regex parses back.
            return IsNan ? "NaN" : string.Format(CultureInfo.InvariantCulture, format, this[unit], unit);
        }

        #endregion
    }

    /// <summary>
    /// Property-editor converter that uses Force's string operator and ToString.
    /// </summary>
    public class ForceUnitTypeConverter : TypeConverters.TypeConverter
    {
        public ForceUnitTypeConverter() : base(typeof(Force), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            return (Force)value;
        }

        public override string ConvertToString(object obj)
        {
            // Any other type is rejected with ArgumentException.
            if (obj is Force)
                return obj.ToString();
            else
                throw new ArgumentException(obj + " is not a valid Force");
        }

    }
}
