/*
 * Converts Boolean values to and from text, reporting the user-defined type name "Bool".
 */
using System;
using System.ComponentModel.Design;

namespace galverex.TypeConverters
{
  public class BooleanTypeConverter
  : TypeConverter
  {
    public BooleanTypeConverter()
    : base(typeof(Boolean), NamingConvention.UserDefined)
    {
    }

    public override String TypeName => "Bool";

    public override object ConvertFromString(string value)
    {
      // Boolean.Parse ignores case and surrounding whitespace and throws FormatException for any
      // word other than true or false. Output is "True" or "False".
      return Boolean.Parse(value);
    }

    public override string ConvertToString(object obj)
    {
      if (obj is Boolean)
        return obj.ToString();

      throw new ArgumentException("bool expected");
    }
  }
}
