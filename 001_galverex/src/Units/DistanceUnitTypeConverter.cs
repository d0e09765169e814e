/*
 * Lets the galverex TypeConverter machinery turn text into a Distance and back, by using
 * Distance's implicit string conversion and its ToString, which prints in MeasurementUnit.
 */
using System;
using galverex.TypeConverters;

namespace galverex.Units
{
  public class DistanceUnitTypeConverter : TypeConverter
  {
    public DistanceUnitTypeConverter()
      : base(typeof(Distance), NamingConvention.Name)
    {
    }

    public override object ConvertFromString(string value)
    {
      return ((Distance)value);
    }

    public override string ConvertToString(object obj)
    {
      // Any non-Distance argument, null included, is rejected with an ArgumentException.
      if (obj is Distance)
      {
        return (obj.ToString()!);
      }
      else
      {
        throw new ArgumentException($"{obj} is not a valid Distance");
      }
    }
  }
}
