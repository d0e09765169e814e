/*
 * Rebuilds a RectD from its X, Y, Width and Height property values, unboxed as double and passed
 * in that order. It reports instance creation as supported, so callers rebuild the rectangle from
 * its parts.
 */
using galverex.TypeConverters;
using System.Collections;
using System.ComponentModel;

namespace galverex.Geometry
{
    public class RectangleDConverter : ExpandableTypeConverter<RectDTypeConverter>
    {
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            return new RectD(
              (double)propertyValues["X"],
              (double)propertyValues["Y"],
              (double)propertyValues["Width"],
              (double)propertyValues["Height"]
            );
        }
    }
}
