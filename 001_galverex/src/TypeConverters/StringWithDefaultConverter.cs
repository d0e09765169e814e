/*
 * Lets System.ComponentModel turn text into a StringWithDefault. When the context names a property
 * on an instance, the object already held by that property gets the new Value and is returned, so
 * it keeps its other state. Otherwise a new StringWithDefault is built with null as its second
 * argument. Non-string values go to the base converter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace galverex.TypeConverters
{
    internal class StringWithDefaultConverter : System.ComponentModel.TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof (string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var str = value as string;
            if (str != null)
            {
                if (context != null && context.PropertyDescriptor != null && context.Instance != null)
                {
                    var swd = (StringWithDefault) context.PropertyDescriptor.GetValue(context.Instance);
                    swd.Value = str;
                    return swd;
                }
                else
                    return new StringWithDefault(str, null);
            }
            else
                return base.ConvertFrom(context, culture, value);
        }
    }
}
