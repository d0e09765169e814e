/*
 * Holds an area as a double in square metres (ValueSI) together with the unit it was last given
 * in. It converts between units by dividing or multiplying by a static per-unit scaling table. The
 * static constructor fills that table first and then builds the parsing regex from its keys, so
 * the order of those two steps matters. The string conversion, FromString and the type converter
 * all parse through that regex. Equality, hashing and ordering look only at ValueSI, while
 * ToString prints in MeasurementUnit, so two equal areas can print differently.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using galverex.Extensions;
using galverex.StringExtensions;

namespace galverex.Units
{
  [Serializable]
  [TypeConverter(typeof(TypeConverters.ExpandableTypeConverter<AreaUnitTypeConverter>))]
  public struct Area : IUnit<Area.Unit>, IComparable
  {
    #region enum

    /// <summary>
    /// square_m is the zero member, so a default(Area) reports square_m as its unit with a ValueSI
    /// of 0.
    /// </summary>
    public enum Unit
    {
      [Description("m²")]
      square_m,
      [Description("cm²")]
      square_cm,
      [Description("mm²")]
      square_mm,
      [Description("um²")]
      square_um,
      [Description("km²")]
      square_km
    }

    #endregion

    #region private members

    /// <summary>
    /// Accepts an optional sign, an optional integer part, an optional fraction, an optional
    /// exponent, or the literal NaN. Whatever matches here is later handed to double.Parse with the
    /// invariant culture.
    /// </summary>
    private const string FloatRegEx = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?|NaN";
    /// <summary>
    /// Holds how many of each unit make one square metre. Dividing by the entry converts a value to
    /// SI, and multiplying converts it back.
    /// </summary>
    private static readonly Dictionary<Unit, double> _unitScalings;
    private static readonly Regex? _stringToAreaRegex; 

    #endregion

    #region constructor
    static Area()
    {
      _unitScalings = new Dictionary<Unit, double>();
      _unitScalings.Add(Unit.square_m, 1.0);
      // Each entry is the square of the linear factor, so 100 cm per metre gives 10000 cm² per m².
      _unitScalings.Add(Unit.square_cm, 100.0 * 100.0);
      _unitScalings.Add(Unit.square_mm, 1000.0 * 1000.0);
      // 1e6 micrometres per metre, squared, gives 1e12 um² per m².
      _unitScalings.Add(Unit.square_um, 1000.0 * 1000.0 * 1000.0 * 1000.0);
      // This is the only entry below 1. For example, 2e6 m² multiplied by 1e-6 reads as 2 km².
      _unitScalings.Add(Unit.square_km, 1.0 / (1000.0 * 1000.0));
      StringBuilder sb = new StringBuilder();
      // The unit alternatives begin with the dictionary keys, which are the enum names, so text
      // such as "3 square_cm" also matches.
      sb.AppendRange(_unitScalings.Keys, "|");
      // Adds both the superscript symbols and caret spellings; the caret is escaped so the regex
      // reads it as a literal.
      sb.Append("|m²|cm²|mm²|um²|km²|m\\^2|cm\\^2|mm\\^2|um\\^2|km\\^2");
      // The #f and #u placeholders are replaced before compiling. The whole trimmed input must
      // then be a number, optional whitespace and an optional unit, and the match ignores case.
      _stringToAreaRegex = new Regex(@"^(?<val>#f)\s*(?<unit>#u)?$".Replace("#f", FloatRegEx).Replace("#u", (sb.ToString())), RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
    }

    public Area(double value, Unit unit = Unit.square_m)
    {
      // Stores the value in SI. For example, 5 with square_cm gives 5 / 10000 = 0.0005. An unknown
      // unit key makes the dictionary lookup throw.
      ValueSI = value / _unitScalings[unit];
      MeasurementUnit = unit;
    }

    #endregion

    #region public methods

    /// <summary>
    /// Compares only the SI values, so 1 m² equals 10000 cm² whatever MeasurementUnit each one
    /// holds. Any other object is passed to double.Equals, which is true only for a boxed double
    /// equal to ValueSI.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj is Area)
      {
        Area d = (Area)obj;
        return ValueSI.Equals(d.ValueSI);
      }
      else
      {
        return ValueSI.Equals(obj);
      }
    }

    public override int GetHashCode()
    {
      return ValueSI.GetHashCode();
    }

    /// <summary>
    /// Orders areas by SI value. For any other object, double.CompareTo(object) returns 1 for null
    /// and throws if the object is not a double.
    /// </summary>
    public int CompareTo(object? obj)
    {
      if (obj is Area)
      {
        Area d = (Area)obj;
        return ValueSI.CompareTo(d.ValueSI);
      }
      else
      {
        return ValueSI.CompareTo(obj);
      }
    }

    /// <summary>
    /// The getter converts ValueSI into the requested unit. The setter stores the SI value and also
    /// switches MeasurementUnit, so a later ToString prints in that unit.
    /// </summary>
    public double this[Unit unit]
    {
      get
      {
        return ValueSI * _unitScalings[unit];
      }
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
    public bool IsNan
    {
      get
      {
        return double.IsNaN(this.ValueSI);
      }
    }

    #endregion

    #region public operators

    /// <summary>
    /// Yields the square-metre value and discards the unit.
    /// </summary>
    public static implicit operator double(Area m)
    {
      return (m.ValueSI);
    }

    public static implicit operator Area(double value)
    {
      return new Area(value, Unit.square_m);
    }

    /// <summary>
    /// Replaces the whole struct with the parsed result, which lets generic IUnit code fill in a
    /// new instance from text.
    /// </summary>
    public void FromString(string value)
    {
      this = (Area)value;
    }

    /// <summary>
    /// For example, "2.5 cm²" matches with val "2.5" and unit "cm²", which gives square_cm and
    /// ValueSI 0.00025. "NaN" on its own gives a NaN area in square metres.
    /// </summary>
    public static implicit operator Area(string value)
    {
      Match match = _stringToAreaRegex.Match(value.Trim());
      if (match.Success)
      {
        double dVal = double.Parse(match.Groups["val"].Value, CultureInfo.InvariantCulture);
        Unit unit;
        switch (match.Groups["unit"].Value)
        {
          // An empty unit group means no unit was written, so the value is taken as square metres.
          case "":
          case "m²":
          case "m^2":
            unit = Unit.square_m;
            break;
          case "cm²":
          case "cm^2":
            unit = Unit.square_cm;
            break;
          case "mm²":
          case "mm^2":
            unit = Unit.square_mm;
            break;
          case "um²":
          case "um^2":
            unit = Unit.square_um;
            break;
          case "km²":
          case "km^2":
            unit = Unit.square_km;
            break;
          default:
            // This case is reached by the enum-name alternatives, such as "square_km". Enum.Parse
            // matches them ignoring case.
            unit = (Unit)Enum.Parse(typeof(Unit), match.Groups["unit"].Value, true);
            break;
        }
        return new Area(dVal, unit);
      }
      else
      {
        // Thrown for text that fails the regex, such as an unknown unit or a missing number.
        throw new ArgumentException("Input string has an invalid format", nameof(value));
      }
    }

    public override string ToString()
    {
      return ToString(MeasurementUnit);
    }

    public string ToString(Unit unit)
    {
      return (ToString("{0} {1}", unit));
    }

    /// <summary>
    /// Argument 0 is the value in the requested unit and argument 1 is the unit's description text.
    /// A NaN value prints as just "NaN", which the string conversion accepts back.
    /// </summary>
    public string ToString(string format, Unit unit)
    {
      if (!this.IsNan)
      {
        return (string.Format(CultureInfo.InvariantCulture, format, this[unit], unit.ToDescriptionString()));
      }
      else
      {
        return ("NaN");
      }
    }    

    #endregion
  }
}
