using System;
using System.Linq;

namespace galverex.Geometry.Transform3D
{
    /// <summary>
    /// Converts an Y rotation to and from text: radians stored, degrees written with a trailing "°".
    /// </summary>
    public class RotYTransformTypeConverter : TypeConverters.TypeConverter
    {
        public RotYTransformTypeConverter()
            : base(typeof(RotYTransform), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            // A "°" anywhere marks degrees and converts to radians, e.g. "90°" gives about 1.5708;
            // without it the number is read as radians.
            if (value.Contains('°'))
                return new RotYTransform(double.Parse(value.Replace("°", String.Empty), System.Globalization.CultureInfo.InvariantCulture) * Math.PI / 180);
            return new RotYTransform(double.Parse(value, System.Globalization.CultureInfo.InvariantCulture));
        }

        public override string ConvertToString(object obj)
        {
            if (obj is RotYTransform)
                return (((RotYTransform)obj).Angle * 180 / Math.PI).ToString(System.Globalization.CultureInfo.InvariantCulture) + "°";

            throw new ArgumentException("RotYTransform expected");
        }
    }
}
