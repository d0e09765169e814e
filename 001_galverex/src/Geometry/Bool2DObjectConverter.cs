/*
 * Lets a property grid rebuild a Bool2D from its expanded X and Y sub-properties; the class is
 * paired with Bool2DTypeConverter as its type argument.
 */
using System;
using System.Collections;
using System.ComponentModel;
using galverex.TypeConverters;

namespace galverex.Geometry
{
    public class Bool2DObjectConverter : ExpandableTypeConverter<Bool2DTypeConverter>
    {
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            // Both entries must be present and hold boxed bools, otherwise the unboxing cast
            // throws.
            return new Bool2D((Boolean)propertyValues["X"], (Boolean)propertyValues["Y"]);
        }
    }
}
