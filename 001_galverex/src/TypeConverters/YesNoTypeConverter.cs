/*
 * Shows a bool as "yes" or "no" for System.ComponentModel consumers and reads those words back.
 * The standard values are exactly true and false and are marked exclusive, so a caller offering a
 * choice lists only those two, and ConvertTo displays them as the two words.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace galverex.TypeConverters
{
    public class YesNoTypeConverter : System.ComponentModel.TypeConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(bool) || sourceType == typeof(string))
                return true;
            else
                return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string str)
            {
                // Matching ignores case and surrounding spaces, so " Yes " gives true. Any other
                // string, "true" included, goes to the base converter, which throws
                // NotSupportedException.
                var smallStr = str.Trim().ToLower();
                if (smallStr == "yes")
                    return true;
                else if (smallStr == "no")
                    return false;
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is bool)
            {
                var useColor = (bool)value;
                if (destinationType == typeof(string))
                {
                    if (!useColor)
                        return "no";
                    else
                        return "yes";
                }
            }
            // Values that are not bool, and target types other than string, are left to the base
            // behavior.
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new ArrayList { true, false });
        }
    }
}
