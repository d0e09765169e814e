using System;
using System.Globalization;
using System.Text.RegularExpressions;
using galverex.TypeConverters;

namespace galverex.Geometry
{
    /// <summary>
    /// Rectangle in double precision; like RectangleF, Right and Bottom lie outside it.
    /// </summary>
    [Serializable]
    public struct RectD : IRectangle<double>
    {
        /// <summary>
        /// Values are stored as given; a negative width or height is not normalized here.
        /// </summary>
        public RectD(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        /// <summary>
        /// Strict comparisons: rectangles that only share an edge do not intersect, e.g. (0,0)[1x1]
        /// and (1,0)[1x1].
        /// </summary>
        public bool IntersectsWith(IRectangle<double> rect)
        {
            return rect.X < X + Width && X < rect.X + rect.Width && rect.Y < Y + Height && Y < rect.Y + rect.Height;
        }

        /// <summary>
        /// Half-open: a point on the left or top edge is inside, one on the right or bottom edge is
        /// not.
        /// </summary>
        public bool Contains(I2D<double> p)
        {
            return X <= p.X && p.X < X + Width && Y <= p.Y && p.Y < Y + Height;
        }
    }

    /// <summary>
    /// Text form is "(x,y)[width x height]", as for RectangleF.
    /// </summary>
    public class RectDTypeConverter : TypeConverter
    {
        /// <summary>
        /// One number with optional sign, fraction and exponent, such as "-1.5e3" or ".5".
        /// </summary>
        private const string f = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?";
        private static readonly Regex _regex = new Regex(@"\(\s*(?<x>" + f + @")\s*,\s*(?<y>" + f + @")\s*\)\s*\[\s*(?<width>" + f + @")\s*x\s*(?<height>" + f + @")\s*\]");

        public RectDTypeConverter() : base(typeof(RectD), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            // The pattern is not anchored, so text around the match is ignored; the "x" must be
            // lower case.
            var m = _regex.Match(value);
            if (m.Success)
                return new RectD(double.Parse(m.Groups["x"].Value, CultureInfo.InvariantCulture),
                    double.Parse(m.Groups["y"].Value, CultureInfo.InvariantCulture),
                    double.Parse(m.Groups["width"].Value, CultureInfo.InvariantCulture),
                    double.Parse(m.Groups["height"].Value, CultureInfo.InvariantCulture));
            throw new ArgumentException(value + " is not a valid RectD definition (x,y)[width x height]");
        }

        public override string ConvertToString(object obj)
        {
            if (obj is RectD r)
                return string.Format(CultureInfo.InvariantCulture, "({0},{1})[{2}x{3}]", r.X, r.Y, r.Width, r.Height);
            throw new ArgumentException("RectD expected");
        }
    }
}
