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
    ///     Mass struct
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableTypeConverter<MassUnitTypeConverter>))]
    public struct Mass : IUnit<Mass.Unit>
    {
        /// <summary>
        /// Member names are also the accepted unit tokens and the printed unit text.
        /// </summary>
        public enum Unit
        {
            kg,
            g,
            mg,
            ug,
            t,
        }

        /// <summary>
        ///     Scaling factors for each mass unit
        /// </summary>
        private static Dictionary<Unit, double> _unitScalings;

        /// <summary>
        ///     Regex for parsing mass strings
        /// </summary>
        private static Regex _stringToMassRegex;

        /// <summary>
        /// The number pattern is filled in before the regex is built in the static constructor.
        /// </summary>
        private static string floatRegEx;

        #region Constructors

        /// <summary>
        /// Builds the factor table and the regex; the alternation is "kg|g|mg|ug|t".
        /// </summary>
        static Mass()
        {
            _unitScalings = new Dictionary<Unit, double>();
            // Must be set before the Replace below uses it, since it is a plain static field and
            // not a constant.
            floatRegEx = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?|NaN";
            //mass scaling factors
            _unitScalings.Add(Unit.kg, 1);
            // The factor is units per kilogram: 500 g -> 500 / 1e3 = 0.5 kg.
            _unitScalings.Add(Unit.g, 1e3);
            _unitScalings.Add(Unit.mg, 1e6);
            _unitScalings.Add(Unit.ug, 1e9);
            // A tonne is 1000 kg, so the factor is below one: 2 t -> 2 / 1e-3 = 2000 kg.
            _unitScalings.Add(Unit.t, 1e-3);
            var conversionStrings = new StringBuilder();
            conversionStrings.AppendRange(_unitScalings.Keys, "|");
            //initialize mass regular expression
            _stringToMassRegex = new Regex(
                @"^(?<val>#f)\s*(?<unit>#u)?$"
                    .Replace("#f", floatRegEx)
                    .Replace("#u", conversionStrings.ToString()),
                RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }

        /// <summary>
        ///     Creates a new mass struct
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="unit">Unit of mass. Default is kilogram.</param>
        public Mass(double value, Unit unit = Unit.kg)
        {
            //create mass value in SI-units
            ValueSI = value / _unitScalings[unit];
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
            // Compares kilograms only; the display unit is ignored.
            if (obj is Mass)
            {
                Mass m = (Mass)obj;
                return ValueSI.Equals(m.ValueSI);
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
            // Hash of the kilogram value, consistent with Equals.
            return ValueSI.GetHashCode();
        }
        /// <summary>
        /// Compares this instance to a specified object and returns an indication of their relative values.
        /// </summary>
        /// <param name="obj">An System.Object or null.</param>
        /// <returns>A signed number indicating the relative values of this instance and the value parameter.</returns>
        public int CompareTo(object obj)
        {
            // Non-Mass input goes to double.CompareTo(object), which throws for types other than
            // double.
            if (obj is Mass)
            {
                Mass m = (Mass)obj;
                return ValueSI.CompareTo(m.ValueSI);
            }
            else
                return ValueSI.CompareTo(obj);
        }
        #endregion
        /// <summary>
        ///     Gets or sets the value of mass in the specified unit.
        /// </summary>
        /// <value>The value.</value>
        public double this[Unit unit]
        {
            // Kilograms scaled into the requested unit, e.g. 0.25 kg in g -> 250.
            get { return ValueSI * _unitScalings[unit]; }
            set
            {
                // The setter also switches the display unit.
                ValueSI = value / _unitScalings[unit];
                MeasurementUnit = unit;
            }
        }

        /// <summary>
        /// The unit the value was given in, used for string conversion
        /// </summary>
        [Browsable(false)]
        public Unit MeasurementUnit { get; set; }
        /// <summary>
        /// The mass in kilograms, used by equality, ordering and the double conversion.
        /// </summary>
        [Browsable(false)]
        public double ValueSI { get; set; }
        [Browsable(false)]
        public bool IsNan 
        { 
            get { return double.IsNaN(ValueSI); }
        }


        /// <summary>
        ///     Performs an implicit conversion from <see cref="Mass" /> to <see cref="System.Double" />.
        /// </summary>
        /// <param name="m">The m.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator double(Mass m)
        {
            // Gives kilograms regardless of MeasurementUnit.
            return m.ValueSI;
        }

        /// <summary>
        ///     Performs an implicit conversion from <see cref="double" /> to <see cref="Mass" />.
        /// </summary>
        /// <returns>A new mass with the given value in kg.</returns>
        public static implicit operator Mass(double value)
        {
            // A bare number is taken as kilograms.
            return new Mass(value);
        }

        /// <summary>
        /// Gets the value from a string using the string conversion operator
        /// </summary>
        /// <param name="value">The string value</param>
        public void FromString(string value)
        {
            // Overwrites the whole struct with the parsed result.
            this = (Mass)value;
        }

        /// <summary>
        ///     Performs an implicit conversion from string to <see cref="Mass" />.
        /// </summary>
        /// <param name="value">Value as string. Examples: 1.4kg, 12.3ug, 14mg, 1.2, -12g, 11t </param>
        /// <returns> The result of the conversion.</returns>
        public static implicit operator Mass(string value)
        {
            //parse string
            Match match = _stringToMassRegex.Match(value.Trim());
            if (match.Success)
            {
                var val = double.Parse(match.Groups["val"].Value, CultureInfo.InvariantCulture);
                Unit unit;

                // The trimmed token is used both for the switch and for Enum.Parse, which ignores
                // case, so "KG" works.
                string unitText = match.Groups["unit"].Value.Trim();
                switch (unitText)
                {
                    // A number without a unit means kilograms.
                    case "":
                        unit = Unit.kg;
                        break;
                    default:
                        unit = (Unit)Enum.Parse(typeof(Unit), unitText, true);
                        break;
                }

                return new Mass(val, unit);
            }

            // Non-matching text ends here.
            throw (new ArgumentException("Input string has an invalid format", "value"));
        }


        #region To-methods

        /// <summary>
        /// Converts this mass to a string with the default format
        /// </summary>
        public override string ToString()
        {
            return ToString(MeasurementUnit);
        }

        /// <summary>
        /// Converts this mass to a string with a specified unit
        /// </summary>
        public string ToString(Unit unit)
        {
            // Uses a fixed "{0} {1}" format, e.g. "250 g".
            return ToString("{0} {1}", unit);
        }

        /// <summary>
        /// Converts this <see cref="Mass" /> to a string.
        /// </summary>
        /// <param name="format">The format string.
        ///     use format pattern {0}, {1} as placeholders for the value and unit:
        ///     e.g.: Console.WriteLine(mass.ToString("{0} {1}"))
        /// </param>
        /// <param name="unit">The conversion unit.
        /// </param>
        /// <returns>
        /// A <see cref="System.String" /> that represents this mass.
        /// </returns>
        public string ToString(string format, Unit unit)
        {
            // The enum name is printed as the unit, so the output parses back.
            return IsNan ? "NaN" : string.Format(CultureInfo.InvariantCulture, format, this[unit], unit);
        }
        #endregion
    }
    /// <summary>
    /// Property-editor converter built on Mass's string operator and ToString.
    /// </summary>
    public class MassUnitTypeConverter : TypeConverters.TypeConverter
    {
        public MassUnitTypeConverter() : base(typeof(Mass), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            return (Mass)value;
        }

        public override string ConvertToString(object obj)
        {
            if (obj is Mass)
                return obj.ToString();
            else
                throw new ArgumentException(obj + " is not a valid Mass");
        }

    }

}
