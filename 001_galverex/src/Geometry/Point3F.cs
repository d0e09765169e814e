using System;
using System.Globalization;
using System.Text.RegularExpressions;
using galverex.TypeConverters;

namespace galverex.Geometry
{
    /// <summary>
    /// A point in space in single precision.
    /// </summary>
    [Serializable]
    public struct Point3F : I3D<float>
    {
        public Point3F(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }

    /// <summary>
    /// Text form is "(x,y,z)" with invariant-culture floats.
    /// </summary>
    public class Point3FTypeConverter : TypeConverter
    {
        private const string f = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?";
        /// <summary>
        /// Same number pattern as Point3D; NaN and infinities are not accepted.
        /// </summary>
        private static readonly Regex _regex = new Regex(@"\(\s*(?<x>" + f + @")\s*,\s*(?<y>" + f + @")\s*,\s*(?<z>" + f + @")\s*\)");

        public Point3FTypeConverter() : base(typeof(Point3F), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            // A search, not a full match, so text around the parentheses is ignored.
            var m = _regex.Match(value);
            // Parsed straight to float, so extra digits round to single precision; for example,
            // 0.1 reads as the nearest float.
            if (m.Success)
                return new Point3F(float.Parse(m.Groups["x"].Value, CultureInfo.InvariantCulture),
                    float.Parse(m.Groups["y"].Value, CultureInfo.InvariantCulture),
                    float.Parse(m.Groups["z"].Value, CultureInfo.InvariantCulture));
            throw new ArgumentException(value + " is not a valid Point3F definition (x,y,z)");
        }

        public override string ConvertToString(object obj)
        {
            // Invariant culture keeps '.' as the decimal point, so the commas stay separators.
            if (obj is Point3F p)
                return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", p.X, p.Y, p.Z);
            throw new ArgumentException("Point3F expected");
        }
    }
}
