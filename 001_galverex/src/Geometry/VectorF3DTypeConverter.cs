using System;
using galverex.TypeConverters;

namespace galverex.Geometry
{
    /// <summary>
    /// Uses VectorF3D's own text form "x; y; z".
    /// </summary>
    public class VectorF3DTypeConverter : TypeConverter
    {
        public VectorF3DTypeConverter()
            : base(typeof(VectorF3D), NamingConvention.Name)
        { }

        public override object ConvertFromString(string value)
        {
            // Parsing and formatting stay in VectorF3D, so the text form has one definition.
            return VectorF3D.Parse(value);
        }

        public override string ConvertToString(object obj)
        {
            // Relies on ToString giving what VectorF3D.Parse accepts, so values round-trip.
            if (obj is VectorF3D)
                return ((VectorF3D)obj).ToString();

            throw new ArgumentException("VectorF3D expected.");
        }
    }
}
