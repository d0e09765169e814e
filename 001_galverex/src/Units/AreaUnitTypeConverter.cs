/*
 * Lets the galverex TypeConverter machinery turn text into an Area and back, by using Area's
 * implicit string conversion and its ToString, which prints in MeasurementUnit.
 */
using System;
using galverex.TypeConverters;

namespace galverex.Units
{
  public class AreaUnitTypeConverter : TypeConverter
  {
    public AreaUnitTypeConverter()
      : base(typeof(Area), NamingConvention.Name)
    {
    }

    public override object ConvertFromString(string value)
    {
      return ((Area)value);
    }

    public override string ConvertToString(object obj)
    {
      // Any non-Area argument, null included, is rejected with an ArgumentException.
      if (obj is Area)
      {
        return (obj.ToString()!);
      }
      else
      {
        throw new ArgumentException($"{obj} is not a valid Area");
      }
    }
  }
}
