using System;

namespace galverex.Geometry.Transform3D
{
    /// <summary>
    /// Converts a perspective transform to and from its distance d.
    /// </summary>
    public class PerspectiveTransformTypeConverter : TypeConverters.TypeConverter
    {
        public PerspectiveTransformTypeConverter()
            : base(typeof(PerspectiveTransform), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            // The whole text must be one invariant-culture number, e.g. "500"; any other text
            // makes double.Parse throw.
            return new PerspectiveTransform(double.Parse(value, System.Globalization.CultureInfo.InvariantCulture));
        }

        public override string ConvertToString(object obj)
        {
            if (obj is PerspectiveTransform)
                return ((PerspectiveTransform)obj).D.ToString(System.Globalization.CultureInfo.InvariantCulture);

            throw new ArgumentException("PerspectiveTransform expected");
        }
    }
}
