using System;

namespace galverex.Geometry.Transform3D
{
    /// <summary>
    /// The identity has no parameters, so it is written as an empty string and any text reads
    /// back as the identity.
    /// </summary>
    public class EyeTransformTypeConverter : TypeConverters.TypeConverter
    {
        public EyeTransformTypeConverter()
            : base(typeof(EyeTransform), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            return new EyeTransform();
        }

        public override string ConvertToString(object obj)
        {
            if (obj is EyeTransform)
                return String.Empty;

            throw new ArgumentException("EyeTransform expected");
        }
    }
}
