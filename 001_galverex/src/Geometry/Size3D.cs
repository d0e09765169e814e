using System;
using System.Globalization;
using System.Text.RegularExpressions;
using galverex.TypeConverters;

namespace galverex.Geometry
{
    [Serializable]
    public struct Size3D
    {
        public Size3D(double width, double height, double depth)
        {
            Width = width;
            Height = height;
            Depth = depth;
        }

        public double Width { get; set; }
        public double Height { get; set; }
        public double Depth { get; set; }
    }

    /// <summary>
    /// Text form is "[width x height x depth]", extending the SizeF form.
    /// </summary>
    public class Size3DTypeConverter : TypeConverter
    {
        /// <summary>
        /// One number with optional sign, fraction and exponent, such as "-1.5e3" or ".5".
        /// </summary>
        private const string f = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?";
        private static readonly Regex _regex = new Regex(@"\[\s*(?<width>" + f + @")\s*x\s*(?<height>" + f + @")\s*x\s*(?<depth>" + f + @")\s*\]");

        public Size3DTypeConverter() : base(typeof(Size3D), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            // The pattern is not anchored, so text around the match is ignored; both "x" must be
            // lower case.
            var m = _regex.Match(value);
            if (m.Success)
                return new Size3D(double.Parse(m.Groups["width"].Value, CultureInfo.InvariantCulture),
                    double.Parse(m.Groups["height"].Value, CultureInfo.InvariantCulture),
                    double.Parse(m.Groups["depth"].Value, CultureInfo.InvariantCulture));
            throw new ArgumentException(value + " is not a valid Size3D definition [width x height x depth]");
        }

        public override string ConvertToString(object obj)
        {
            if (obj is Size3D s)
                return string.Format(CultureInfo.InvariantCulture, "[{0}x{1}x{2}]", s.Width, s.Height, s.Depth);
            throw new ArgumentException("Size3D expected");
        }
    }
}
