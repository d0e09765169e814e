using System;
using System.Collections;
using System.ComponentModel;
using galverex.TypeConverters;

namespace galverex.Geometry
{
    /// <summary>
    /// Lets property grids edit X, Y and Z separately and rebuild the struct from them.
    /// </summary>
    public class VectorF3DObjectConverter : ExpandableTypeConverter<VectorF3DTypeConverter>
    {
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            // Throws if the dictionary lacks a float X, Y or Z entry.
            return new VectorF3D((float)propertyValues["X"], (float)propertyValues["Y"], (float)propertyValues["Z"]);
        }
    }
}
