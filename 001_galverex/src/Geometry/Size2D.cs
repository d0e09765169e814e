using System;
using System.Globalization;
using System.Text.RegularExpressions;
using galverex.TypeConverters;

namespace galverex.Geometry
{
    [Serializable]
    public struct Size2D
    {
        public Size2D(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    /// <summary>
    /// Text form is "[width x height]", as for SizeF.
    /// </summary>
    public class Size2DTypeConverter : TypeConverter
    {
        /// <summary>
        /// One number with optional sign, fraction and exponent, such as "-1.5e3" or ".5".
        /// </summary>
        private const string f = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?";
        private static readonly Regex _regex = new Regex(@"\[\s*(?<width>" + f + @")\s*x\s*(?<height>" + f + @")\s*\]");

        public Size2DTypeConverter() : base(typeof(Size2D), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            // The pattern is not anchored, so text around the match is ignored; the "x" must be
            // lower case.
            var m = _regex.Match(value);
            if (m.Success)
                return new Size2D(double.Parse(m.Groups["width"].Value, CultureInfo.InvariantCulture),
                    double.Parse(m.Groups["height"].Value, CultureInfo.InvariantCulture));
            throw new ArgumentException(value + " is not a valid Size2D definition [width x height]");
        }

        public override string ConvertToString(object obj)
        {
            if (obj is Size2D s)
                return string.Format(CultureInfo.InvariantCulture, "[{0}x{1}]", s.Width, s.Height);
            throw new ArgumentException("Size2D expected");
        }
    }

    public class Size2DArrayTypeConverter : ArrayTypeConverter
    {
        /// <summary>
        /// Elements are joined with ";", which the "[w x h]" form never contains.
        /// </summary>
        public Size2DArrayTypeConverter() : base(new Size2DTypeConverter(), ";", TypeConverter.NamingConvention.Name) { }
    }
}
