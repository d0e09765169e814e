using System;
using System.Globalization;
using System.Text.RegularExpressions;
using galverex.TypeConverters;

namespace galverex.Geometry
{
    /// <summary>
    /// A point in space. Converting it to a VectorD3D gives W = 1, so translations act on it.
    /// </summary>
    [Serializable]
    public struct Point3D : I3D<double>
    {
        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        /// <summary>
        /// The difference of two points, taken coordinate by coordinate.
        /// </summary>
        public static Point3D operator -(Point3D p1, Point3D p2)
        {
            return new Point3D(p1.X - p2.X, p1.Y - p2.Y, p1.Z - p2.Z);
        }

        /// <summary>
        /// W is whatever VectorD3D's three-argument constructor gives; the class summary states 1.
        /// </summary>
        public static explicit operator VectorD3D(Point3D p)
        {
            return new VectorD3D(p.X, p.Y, p.Z);
        }

        /// <summary>
        /// W is dropped.
        /// </summary>
        public static explicit operator Point3D(VectorD3D v)
        {
            return new Point3D(v.X, v.Y, v.Z);
        }
    }

    /// <summary>
    /// Text form is "(x,y,z)" with invariant-culture doubles.
    /// </summary>
    public class Point3DTypeConverter : TypeConverter
    {
        private const string f = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?";
        /// <summary>
        /// Each number may carry a sign, fraction and exponent, like "-1.5e-3". NaN and infinities
        /// are not accepted.
        /// </summary>
        private static readonly Regex _regex = new Regex(@"\(\s*(?<x>" + f + @")\s*,\s*(?<y>" + f + @")\s*,\s*(?<z>" + f + @")\s*\)");

        public Point3DTypeConverter() : base(typeof(Point3D), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            // A search, not a full match; for example, "p=(1,2,3);" still reads as (1,2,3).
            var m = _regex.Match(value);
            if (m.Success)
                return new Point3D(double.Parse(m.Groups["x"].Value, CultureInfo.InvariantCulture),
                    double.Parse(m.Groups["y"].Value, CultureInfo.InvariantCulture),
                    double.Parse(m.Groups["z"].Value, CultureInfo.InvariantCulture));
            throw new ArgumentException(value + " is not a valid Point3D definition (x,y,z)");
        }

        public override string ConvertToString(object obj)
        {
            // Invariant culture keeps '.' as the decimal point, so the commas stay separators.
            if (obj is Point3D p)
                return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", p.X, p.Y, p.Z);
            throw new ArgumentException("Point3D expected");
        }
    }
}
