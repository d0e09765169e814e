using System;
using System.Globalization;
using System.Text.RegularExpressions;
using galverex.TypeConverters;

namespace galverex.Geometry
{
    [Serializable]
    public struct Point2D : I2D<double>
    {
        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Takes X and Y; Z and W are dropped.
        /// </summary>
        public Point2D(VectorD3D v)
            : this(v.X, v.Y)
        {
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>
    /// Text form is "(x,y)" with invariant-culture doubles, as for PointF.
    /// </summary>
    public class Point2DTypeConverter : TypeConverter
    {
        /// <summary>
        /// Accepts forms such as "1", ".5" and "-2.5e3", but not "1.". NaN and infinities are not
        /// accepted.
        /// </summary>
        private const string f = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?";
        private static readonly Regex _regex = new Regex(@"\(\s*(?<x>" + f + @")\s*,\s*(?<y>" + f + @")\s*\)");

        public Point2DTypeConverter() : base(typeof(Point2D), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            // A search, not a full match, so text around the parentheses is ignored.
            var m = _regex.Match(value);
            if (m.Success)
                return new Point2D(double.Parse(m.Groups["x"].Value, CultureInfo.InvariantCulture),
                    double.Parse(m.Groups["y"].Value, CultureInfo.InvariantCulture));
            throw new ArgumentException(value + " is not a valid Point2D definition (x,y)");
        }

        public override string ConvertToString(object obj)
        {
            // Invariant culture keeps '.' as the decimal point, so the comma stays an unambiguous
            // separator.
            if (obj is Point2D p)
                return string.Format(CultureInfo.InvariantCulture, "({0},{1})", p.X, p.Y);
            throw new ArgumentException("Point2D expected");
        }
    }
}
