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
    /// A dimensionless ratio stored as a plain fraction in ValueSI: 10 % is stored as 0.1.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableTypeConverter<RatioUnitTypeConverter>))]
    public struct Ratio : IUnit<Ratio.Unit>
    {
        /// <summary>
        /// Signed decimal with an optional exponent, or NaN; it is parsed with the invariant
        /// culture.
        /// </summary>
        private const string FloatRegexPattern = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?|NaN";

        public enum Unit
        {
            /// <summary>
            /// The Description symbols are not read by the code shown; "%" and "‰" are matched
            /// directly in the parse switch.
            /// </summary>
            [Description("%")]
            percent,
            [Description("‰")]
            promille,
            [Description("")]
            num,
            ppm
        }

        /// <summary>
        ///     Scaling factors for each ratio unit
        /// </summary>
        private static Dictionary<Unit, double> _unitScalings;

        /// <summary>
        ///     Regex for parsing ratio strings
        /// </summary>
        private static Regex _stringToPercentageRegex;

        #region Constructors

        /// <summary>
        /// Builds the factors and the regex. The alternation is the enum names plus "%".
        /// </summary>
        static Ratio()
        {
            _unitScalings = new Dictionary<Unit, double>();
            // The factor is units per whole: 10 % -> 10 / 100 = 0.1, 5 ppm -> 5e-6.
            _unitScalings.Add(Unit.percent, 100);
            _unitScalings.Add(Unit.promille, 1e3);
            _unitScalings.Add(Unit.num, 1);
            _unitScalings.Add(Unit.ppm, 1e6);
            var conversionStrings = new StringBuilder();
            conversionStrings.AppendRange(_unitScalings.Keys, "|");
            // This adds the percent and per-mille signs as unit tokens.
            conversionStrings.Append("|%|‰");

            //initialize ratio regular expression
            _stringToPercentageRegex = new Regex(
                @"^(?<val>#f)\s*(?<unit>#u)?$"
                    .Replace("#f", FloatRegexPattern)
                    .Replace("#u", conversionStrings.ToString()),
                RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }

        /// <summary>
        ///     Creates a new <see cref="Ratio" /> struct
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="unit">Unit of ratio. Default is percent.</param>
        public Ratio(double value, Unit unit = Unit.percent)
        {
            //create ratio as plain number
            ValueSI = value / _unitScalings[unit];
            //store measurement unit
            MeasurementUnit = unit;
        }

        #endregion

        /// <summary>
        ///     Gets or sets the value of ratio in the specified unit.
        /// </summary>
        /// <value>The value.</value>
        public double this[Unit unit]
        {
            // The fraction scaled into the unit, e.g. 0.025 in promille -> 25.
            get { return ValueSI * _unitScalings[unit]; }
            set
            {
                // The setter also switches the display unit.
                ValueSI = value / _unitScalings[unit];
                MeasurementUnit = unit;
            }
        }


        /// <summary>
        /// The plain fraction, used by equality, ordering and the double conversion.
        /// </summary>
        [Browsable(false)]
        public double ValueSI { get; set; }

        /// <summary>
        /// The unit the value was given in, used for string conversion
        /// </summary>
        [Browsable(false)]
        public Unit MeasurementUnit { get; set; }


        [Browsable(false)]
        public bool IsNan
        { 
            // NaN can come from the parsed "NaN" token.
            get { return Double.IsNaN(ValueSI); }
        }

        /// <summary>
        ///     Performs an implicit conversion from <see cref="Ratio" /> to <see cref="double" />.
        /// </summary>
        /// <param name="m">The ratio.</param>
        /// <returns>
        ///     The result of the conversion as plain number.
        /// </returns>
        public static implicit operator double(Ratio m)
        {
            // Gives the plain fraction: 10 % -> 0.1.
            return m.ValueSI;
        }

        /// <summary>
        ///     Performs an implicit conversion from <see cref="double" /> to <see cref="Ratio" />.
        /// </summary>
        /// <returns>A new ratio with the percent value given, assuming the percent unit as source.</returns>
        public static implicit operator Ratio(double value)
        {
            // The number is read as percent, so 10 -> 0.1. Converting back to double gives 0.1,
            // not 10.
            return new Ratio(value);
        }


        /// <summary>
        /// Gets the value from a string using the string conversion operator
        /// </summary>
        /// <param name="value">The string value</param>
        public void FromString(string value)
        {
            // Overwrites the whole struct with the parsed value and unit.
            this = (Ratio)value;
        }
        /// <summary>
        ///     Performs an implicit conversion from string to <see cref="Ratio" />.
        /// </summary>
        /// <param name="value">
        ///     Supported formats are: 10%, 10‰, 10ppm, 10percent, 10promille, 10 num
        ///     Unitless values can be used as well and will be interpreted as plain numbers
        /// </param>
        /// <returns>Converts into a new ratio struct.</returns>
        public static implicit operator Ratio(string value)
        {
            //parse string
            Match match = _stringToPercentageRegex.Match(value.Trim());
            // Non-matching text goes to the throw below.
            if (match.Success)
            {
                double val = double.Parse(match.Groups["val"].Value, CultureInfo.InvariantCulture);
                Unit unit;

                // Symbols are handled first, and the remaining tokens are enum names resolved
                // without regard to case.
                switch (match.Groups["unit"].Value.Trim())
                {
                    // A number with no unit is a plain fraction, unlike the double conversion,
                    // which assumes percent.
                    case "":
                        unit = Unit.num;
                        break;
                    case "%":
                        unit = Unit.percent;
                        break;
                    case "‰":
                        unit = Unit.promille;
                        break;
                    default:
                        // Handles "percent", "promille", "num" and "ppm" in any case.
                        unit = (Unit)Enum.Parse(typeof(Unit), match.Groups["unit"].Value, true);
                        break;
                }


                // Divides by the unit factor, e.g. "50 ppm" -> 5e-5.
                return new Ratio(val, unit);
            }

            throw (new ArgumentException("Input string has an invalid format", "value"));
        }


        #region Math-methods

        /// <summary>
        /// Returns a value indicating whether this instance is equal to a specified System.Object.
        /// </summary>
        /// <param name="obj">An System.Object or null.</param>
        /// <returns>true if obj and this instance are the same type and represent the same value; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // Compares the plain fraction, so 10 % equals 100 promille.
            if (obj is Ratio)
            {
                Ratio p = (Ratio)obj;
                return ValueSI.Equals(p.ValueSI);
            }
            else
                return ValueSI.Equals(obj);
        }
        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // Hash of the fraction, consistent with Equals.
            return ValueSI.GetHashCode();
        }
        /// <summary>
        /// Compares this instance to a specified object and returns an indication of their relative values.
        /// </summary>
        /// <param name="obj">An System.Object or null.</param>
        /// <returns>A signed number indicating the relative values of this instance and the value parameter.</returns>
        public int CompareTo(object obj)
        {
            // Non-Ratio input goes to double.CompareTo(object), which throws for types other than
            // double.
            if (obj is Ratio)
                return ValueSI.CompareTo(((Ratio)obj).ValueSI);
            else
                return ValueSI.CompareTo(obj);
        }
        #endregion

        #region To-methods

        /// <summary>
        /// Converts this ratio to a string with the default format
        /// </summary>
        public override string ToString()
        {
            // Prints in the last-used unit, such as "10 percent".
            return ToString(MeasurementUnit);
        }

        /// <summary>
        /// Converts this ratio to a string with a specified unit
        /// </summary>
        public string ToString(Unit unit)
        {
            return ToString("{0} {1}", unit);
        }

        /// <summary>
        /// Converts this <see cref="Ratio" /> to a string.
        /// </summary>
        /// <param name="format">The format string.
        ///     use format pattern {0}, {1} as placeholders for the value and unit:
        ///     e.g.: Console.WriteLine(ratio.ToString("{0} {1}"))
        /// </param>
        /// <param name="unit">
        ///     The conversion unit.
        /// </param>
        /// <returns>
        /// A <see cref="System.String" /> that represents this ratio.
        /// </returns>
        public string ToString(string format, Unit unit)
        {
            // The enum name is printed as the unit, which the parser accepts.
            return IsNan ? "NaN" : string.Format(CultureInfo.InvariantCulture, format, this[unit], unit);
        }
        #endregion
    }

    /// <summary>
    /// Property-editor converter built on Ratio's string operator and ToString.
    /// </summary>
    public class RatioUnitTypeConverter : TypeConverters.TypeConverter
    {
        public RatioUnitTypeConverter() : base(typeof(Ratio), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            return (Ratio)value;
        }

        public override string ConvertToString(object obj)
        {
            if (obj is Ratio)
                return obj.ToString();
            else
                throw new ArgumentException(obj + " is not a valid Ratio");
        }
    }
}
