/*
 * Holds a length as a double in metres (ValueSI) together with the unit it was last given in. It
 * converts between metric and imperial units through a static table of units per metre. The static
 * constructor fills the table and then builds a parsing regex from its keys. The string
 * conversion, FromString and the type converter all parse through that regex. Equality, hashing
 * and ordering use only ValueSI, while ToString prints in MeasurementUnit. The implicit numeric
 * conversions all read plain numbers as metres.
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
  [TypeConverter(typeof(TypeConverters.ExpandableTypeConverter<DistanceUnitTypeConverter>))]
  public struct Distance : IUnit<Distance.Unit>, IComparable
  {
    #region enum

    /// <summary>
    /// m is the zero member, so a default(Distance) reports metres with a ValueSI of 0. The
    /// Description on inch attaches the text "in" to that member.
    /// </summary>
    public enum Unit
    {
      m,
      mm,
      km,
      cm,
      dm,
      um,
      nm,
      pm,
      fm,
      [Description("in")]
      inch,
      ft
    }

    #endregion

    #region private members

    private const string FloatRegEx = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?|NaN";
    /// <summary>
    /// Holds how many of each unit make one metre. For example, inch is 1 / 0.0254 ≈ 39.37, so 12
    /// inches give ValueSI 12 / 39.37 = 0.3048 m, and reading that back in ft gives 0.3048 × (1 /
    /// 0.3048) = 1.
    /// </summary>
    private static readonly Dictionary<Unit, double> _unitScalings;
    private static readonly Regex? _stringToDistanceRegex;

    #endregion

    #region constructor

    static Distance()
    {
      _unitScalings = new Dictionary<Unit, double>();
      _unitScalings.Add(Unit.m, 1.0);
      _unitScalings.Add(Unit.mm, 1000.0);
      _unitScalings.Add(Unit.cm, 100.0);
      _unitScalings.Add(Unit.dm, 10.0);
      _unitScalings.Add(Unit.um, 1000000.0);
      _unitScalings.Add(Unit.nm, 1000000000.0);
      _unitScalings.Add(Unit.pm, 1000000000000.0);
      _unitScalings.Add(Unit.fm, 1000000000000000.0);
      // Units larger than a metre get factors below 1. For example, 2500 m × 0.001 reads as 2.5
      // km.
      _unitScalings.Add(Unit.km, 1.0 / 1000.0);
      _unitScalings.Add(Unit.inch, 1.0 / 0.0254);
      _unitScalings.Add(Unit.ft, 1.0 / 0.3048);
      StringBuilder sb = new StringBuilder();
      sb.AppendRange(_unitScalings.Keys, "|");
      // Adds "in" after the enum-name alternatives so that text such as "3 in" matches the regex.
      sb.Append("|in");
      // The #f and #u placeholders are replaced before compiling. The trimmed input must be a
      // number, optional whitespace and an optional unit, matched ignoring case.
      _stringToDistanceRegex = new Regex(@"^(?<val>#f)\s*(?<unit>#u)?$".Replace("#f", FloatRegEx).Replace("#u", (sb.ToString())), RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
    }

    public Distance(double value, Unit unit = Unit.m)
    {
      // Stores the value in metres. For example, 250 with mm gives 250 / 1000 = 0.25.
      ValueSI = value / _unitScalings[unit];
      MeasurementUnit = unit;
    }

    #endregion

    #region public methods

    /// <summary>
    /// Compares only the SI values, so 1 m equals 1000 mm. Any other object goes to double.Equals,
    /// which is true only for a boxed double of the same value.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj is Distance)
      {
        Distance d = (Distance)obj;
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
    /// Orders by metres. For any other object, double.CompareTo(object) returns 1 for null and
    /// throws unless the object is a double.
    /// </summary>
    public int CompareTo(object? obj)
    {
      if (obj is Distance)
      {
        Distance d = (Distance)obj;
        return ValueSI.CompareTo(d.ValueSI);
      }
      else
      {
        return ValueSI.CompareTo(obj);
      }
    }

    /// <summary>
    /// The getter converts metres into the requested unit. The setter stores metres and also
    /// switches MeasurementUnit, so ToString then prints in that unit.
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
    /// Yields metres and discards the unit.
    /// </summary>
    public static implicit operator double(Distance m)
    {
      return (m.ValueSI);
    }

    public static implicit operator Distance(double value)
    {
      return new Distance(value, Unit.m);
    }

    /// <summary>
    /// Each of these numeric overloads widens its value to double and treats it as metres.
    /// </summary>
    public static implicit operator Distance(float value)
    {
      return new Distance(value, Unit.m);
    }

    public static implicit operator Distance(int value)
    {
      return new Distance(value, Unit.m);
    }

    public static implicit operator Distance(uint value)
    {
      return new Distance(value, Unit.m);
    }

    public static implicit operator Distance(short value)
    {
      return new Distance(value, Unit.m);
    }

    public static implicit operator Distance(ushort value)
    {
      return new Distance(value, Unit.m);
    }

    public static implicit operator Distance(long value)
    {
      return new Distance(value, Unit.m);
    }

    public static implicit operator Distance(ulong value)
    {
      return new Distance(value, Unit.m);
    }

    /// <summary>
    /// Replaces the whole struct with the parsed value, so generic IUnit callers can fill in a new
    /// instance from text.
    /// </summary>
    public void FromString(string value)
    {
      this = (Distance)value;
    }

    public static implicit operator Distance(string value)
    {
      Match match = _stringToDistanceRegex.Match(value.Trim());
      if (match.Success)
      {
        try
        {
          double dVal = double.Parse(match.Groups["val"].Value, CultureInfo.InvariantCulture);
          string sVal = match.Groups["unit"].Value.Trim();
          Unit unit;
          // For example, "3 MM" matches the regex. The unit "MM" then falls to the default case,
          // where the case-insensitive Enum.Parse gives mm. A missing unit means metres, and "in"
          // maps to inch.
          switch (sVal)
          {
            case "":
              unit = Unit.m;
              break;
            case "in":
              unit = Unit.inch;
              break;
            default:
              unit = (Unit)Enum.Parse(typeof(Unit), sVal, true);
              break;
          }
          return new Distance(dVal, unit);
        }
        catch (FormatException fe)
        {
          throw;
        }
      }
      else
      {
        // Thrown for text that fails the regex, such as an unlisted unit or a missing number.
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
    /// A NaN value prints as "NaN" alone, which the regex accepts back.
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
