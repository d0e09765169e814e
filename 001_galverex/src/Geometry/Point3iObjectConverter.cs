/*
 * Rebuilds a Point3i from a dictionary of its X, Y and Z property values and reports that instance
 * creation is supported. Each value is unboxed as int, so a missing or differently typed value
 * throws.
 */
using galverex.TypeConverters;
using System.Collections;
using System.ComponentModel;

namespace galverex.Geometry
{
    public class Point3iObjectConverter : ExpandableTypeConverter<Point3iTypeConverter>
    {
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            return new Point3i(
              (int)propertyValues["X"],
              (int)propertyValues["Y"],
              (int)propertyValues["Z"]
            );
        }
    }
}
