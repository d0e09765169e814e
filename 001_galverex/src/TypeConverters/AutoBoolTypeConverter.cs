/*
 * Two converters for the three-state AutoBool value. AutoBoolTypeConverter maps the words true,
 * false and auto to AutoBool and writes values back through AutoBool's own ToString.
 * AutoBoolTypeConvertert is a System.ComponentModel enum converter for designer-style code, and it
 * hands all parsing to a fresh AutoBoolTypeConverter.
 */
using System;
using System.ComponentModel.Design;

namespace galverex.TypeConverters
{
  public class AutoBoolTypeConverter
  : TypeConverter
  {
    public AutoBoolTypeConverter()
    : base(typeof(AutoBool), NamingConvention.Name)
    {
    }

    public override Object ConvertFromString(String value)
    {
      // Trimming and lowercasing let input such as " TRUE " parse. Any other word throws, and the
      // message carries the normalized text.
      value = value.Trim().ToLower();
      if (value == "true")
        return new AutoBool(AutoBool.State.True);
      if (value == "false")
        return new AutoBool(AutoBool.State.False);
      if (value == "auto")
        return new AutoBool(AutoBool.State.Auto);

      throw new InvalidCastException("Unable to cast the string " + value + " to AutoBool, valid values are: true, false and auto");
    }

    public override String ConvertToString(Object obj)
    {
      if (obj is AutoBool)
        return obj.ToString();

      throw new ArgumentException("AutoBool expected");

    }
  }

  public class AutoBoolTypeConvertert
  : System.ComponentModel.EnumConverter
  {
    public AutoBoolTypeConvertert()
    : base(typeof(AutoBool.State))
    {
    }

    public override Boolean CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType)
    {
      if (sourceType == typeof(string))
      {
        return true;
      }

      return base.CanConvertFrom(context, sourceType);
    }

    public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
    {
      if (destinationType == typeof(string))
      {
        return value.ToString();
      }

      return base.ConvertTo(context, culture, value, destinationType);
    }

    /// <summary>
    /// Every input is turned into text first, whatever its type. The result is an AutoBool, not the
    /// AutoBool.State enum the base converter was built for.
    /// </summary>
    public override Object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
    {
      return new AutoBoolTypeConverter().ConvertFromString(value.ToString());
    }

    public override StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
    {
      // The three values are offered only when the property being edited is of type AutoBool. Any
      // other property gets an empty list.
      if (context.PropertyDescriptor.PropertyType == typeof(AutoBool))
      {
        return new StandardValuesCollection(new Object[] { AutoBool.True, AutoBool.False, AutoBool.Auto});
      }

      return new StandardValuesCollection(new Object[0]);
    }
  }
}
