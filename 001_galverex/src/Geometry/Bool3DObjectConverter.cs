/*
 * Lets a property grid rebuild a Bool3D from its expanded X, Y and Z sub-properties; the class is
 * paired with Bool3DTypeConverter as its type argument.
 */
using System;
using System.Collections;
using System.ComponentModel;
using galverex.TypeConverters;

namespace galverex.Geometry
{
    public class Bool3DObjectConverter : ExpandableTypeConverter<Bool3DTypeConverter>
    {
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            // All three entries must be present and hold boxed bools, otherwise the unboxing cast
            // throws.
            return new Bool3D((Boolean)propertyValues["X"], (Boolean)propertyValues["Y"], (Boolean)propertyValues["Z"]);
        }
    }
}
