/*
 * A speed stored in metres per second, together with the unit it was last set or parsed in. Each
 * unit's factor in _unitScalings gives how many of that unit make one m/s; the constructor and the
 * indexer setter divide by it, and the indexer getter multiplies. Text such as "10 km/h" or "3.5"
 * is parsed through a regex built in the static constructor. ToString prints in MeasurementUnit
 * followed by the unit's description. Equality, hashing and ordering use ValueSI alone, so 1 m/s
 * and 3.6 km/h are equal.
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

namespace galverex.Units
{
  [TypeConverter(typeof (ExpandableTypeConverter<SpeedUnitTypeConverter>))]
  [Serializable]
  public struct Speed : IUnit<Speed.Unit>
  {
    private const string FloatRegEx = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?|NaN";


    /// <summary>
    /// Holds the factor for each unit; km_per_h is 3.6 because 1 m/s equals 3.6 km/h.
    /// </summary>
    private static readonly Dictionary<Unit, Double> _unitScalings = new Dictionary<Unit, Double>();

    static Speed()
    {
      _unitScalings.Add(Unit.m_per_sec, 1);
      _unitScalings.Add(Unit.km_per_h, 3.6);
      _unitScalings.Add(Unit.m_per_h, 3600);
      _unitScalings.Add(Unit.mm_per_sec, 1E+3);
      _unitScalings.Add(Unit.nm_per_sec, 1E+9);
      _unitScalings.Add(Unit.um_per_sec, 1E+6);


      var sb=new StringBuilder();
      // Builds the alternatives for the unit group: the table's keys as appended by AppendRange,
      // followed by the short forms such as km/h.
      sb.AppendRange(_unitScalings.Keys, "|");
      sb.Append("|m/s|km/h|mm/s|um/s|nm/s|m/h");

      // The value part is a signed decimal with an optional exponent, or NaN. It may be followed
      // by whitespace and a unit, and the whole trimmed string must match.
      _stringToSpeedRegex = new Regex(@"^(?<val>#f)\s*(?<unit>#u)?$".Replace("#f", FloatRegEx).Replace("#u", sb.ToString()),
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Compiled);
    }

    public Speed(double value, Unit unit = Unit.m_per_sec)
    {
      // For example, 10 km/h gives ValueSI = 10 / 3.6 ≈ 2.78.
      ValueSI = value/_unitScalings[unit];
      MeasurementUnit = unit;
    }

    public override bool Equals(object obj)
    {
      Speed d;
      if (obj is Speed)
        d = (Speed)obj;
      else
        return ValueSI.Equals(obj);

      return ValueSI.Equals(d.ValueSI);
    }

    public override int GetHashCode()
    {
      return ValueSI.GetHashCode();
    }

    public int CompareTo(object obj)
    {
      Speed d;
      if (obj is Speed)
        d = (Speed)obj;
      else
        return ValueSI.CompareTo(obj);

      return ValueSI.CompareTo(d.ValueSI);
    }

    public double this[Unit unit]
    {
      get
      {
        // For example, reading this[Unit.km_per_h] when ValueSI is 2 gives 7.2.
        return ValueSI * _unitScalings[unit];
      }

      set
      {
        ValueSI = value/_unitScalings[unit];
        MeasurementUnit = unit;
      }
    }



    [Browsable(false)]
    public Unit MeasurementUnit { get; set; }

    [Browsable(false)]
    public double ValueSI { get; set; } // in m/s

    [Browsable(false)]
    public bool IsNan => Double.IsNaN(ValueSI);

    public static implicit operator double(Speed m)
    {
      return m.ValueSI;
    }

    public static implicit operator Speed(double value)
    {
      return new Speed(value, Unit.m_per_sec);
    }

    public void FromString(string value)
    {
      // Replaces the whole struct with the parsed value, MeasurementUnit included.
      this = (Speed)value;
    }

    private static readonly Regex _stringToSpeedRegex;
    public static implicit operator Speed(string value)
    {

      var m = _stringToSpeedRegex.Match(value.Trim());
      if (m.Success)
      {
        var v = double.Parse(m.Groups["val"].Value, CultureInfo.InvariantCulture);
        Unit unit;
        // The switch compares exactly. Any other unit text, such as an enum name like km_per_h,
        // goes to Enum.Parse, which ignores case.
        switch (m.Groups["unit"].Value)
        {
          // A missing unit means metres per second.
          case "": case "m/s": unit = Unit.m_per_sec; break;
          case "km/h": unit = Unit.km_per_h; break;
          case "m/h": unit = Unit.m_per_h; break;
          case "mm/s": unit = Unit.mm_per_sec; break;
          case "um/s": unit = Unit.um_per_sec; break;
          case "nm/s": unit = Unit.nm_per_sec; break;
          default: unit = (Unit)Enum.Parse(typeof(Unit), m.Groups["unit"].Value, true); break;
        }
        return new Speed(v, unit);
      }

      throw new ArgumentException("Input string has an invalid format", "value");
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
      // Prints the value in the requested unit, which need not be the stored one. NaN prints as
      // "NaN" with no unit.
      if (!IsNan)
        return string.Format(CultureInfo.InvariantCulture, format, this[unit], unit.ToDescriptionString());
      return "NaN";
    }

    /// <summary>
    /// Each Description holds the same short form the parser accepts.
    /// </summary>
    public enum Unit
    {
      [Description("m/s")] m_per_sec,
      [Description("km/h")] km_per_h,
      [Description("mm/s")] mm_per_sec,
      [Description("um/s")] um_per_sec,
      [Description("nm/s")] nm_per_sec,
      [Description("m/h")] m_per_h,
    }
  }

  public class SpeedUnitTypeConverter : galverex.TypeConverters.TypeConverter
  {
    public SpeedUnitTypeConverter()
      : base(typeof(Speed), NamingConvention.Name)
    {
    }

    /// <summary>
    /// Parsing goes through Speed's string conversion, which throws ArgumentException on text it
    /// cannot match.
    /// </summary>
    public override Object ConvertFromString(String value)
    {
      return (Speed)value;
    }

    public override String ConvertToString(Object obj)
    {
      // Output uses the value's own MeasurementUnit.
      if (obj is Speed)
        return obj.ToString();

      throw new ArgumentException(obj + " is not a valid Speed");
    }
  }
}
