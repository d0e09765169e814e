/*
 * Supplies the type converter attached to ParameterNodeCollection. It reports that it can convert
 * to ParameterNode and ParameterNodeCollection. For string output it returns a node's Name, or a
 * fixed label for a collection. Any other request goes to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace galverex.Serialization.ParameterNodes
{
    public class ParameterNodeConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType.Equals(typeof (ParameterNode)))
                return true;
            if (destinationType.Equals(typeof(ParameterNodeCollection)))
                return true;
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof (string))
            {
                // The ParameterNode test runs first, so any value that is a ParameterNode returns
                // its Name before the collection check below is reached.
                if (value is ParameterNode pn)
                    return pn.Name;
            }
            if (destinationType == typeof(string) && value is ParameterNodeCollection)
            {
                return "ParameterNodeCollection";
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
