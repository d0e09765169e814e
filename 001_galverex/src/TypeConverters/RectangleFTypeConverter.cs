/*
 * Converts RectangleF to and from "(x,y)[width x height]" with floating-point fields. Invariant
 * culture is used in both directions, so the decimal separator is a dot whatever the current
 * culture. Parsing takes the first match anywhere in the text and throws ArgumentException when
 * there is none.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;

namespace galverex.TypeConverters
{
    public class RectangleFTypeConverter : TypeConverter
    {
        private readonly Regex _regex;

        public RectangleFTypeConverter()
            : base(typeof(RectangleF), NamingConvention.Name)
        {
            // Each number is an optional sign, optional integer digits, an optional dot, required
            // digits and an optional exponent. So "(1.5,-2e1)[3 x .5]" gives X 1.5, Y -20, Width
            // 3, Height 0.5, while "1." with no digit after the dot does not match.
            const string pattern = @"\(\s*" +
                                    @"(?<x>[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?)\s*," +
                                    @"\s*(?<y>[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?)\s*" +
                                    @"\)\s*\[\s*(?<width>[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?)\s*x\s*(?<height>[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?)\s*\]";

            _regex = new Regex(pattern);
        }

        public override object ConvertFromString(string value)
        {
            var match = _regex.Match(value);
            if (match.Success)
            {
                var x = float.Parse(match.Groups["x"].Value, CultureInfo.InvariantCulture);
                var y = float.Parse(match.Groups["y"].Value, CultureInfo.InvariantCulture);
                var w = float.Parse(match.Groups["width"].Value, CultureInfo.InvariantCulture);
                var h = float.Parse(match.Groups["height"].Value, CultureInfo.InvariantCulture);
                return new RectangleF(x, y, w, h);
            }
            else
                throw new ArgumentException(
                    value + " is not a valid RectangleF definition (x,y)[width x height]");
        }

        public override string ConvertToString(object obj)
        {
            RectangleF rect;
            if (obj is RectangleF)
                rect = (RectangleF) obj;
            else
                throw new ArgumentException("RectangleF expected");

            // Writing uses no spaces, for example "(1.5,-20)[3x0.5]", which the pattern reads
            // back.
            return $"({rect.X.ToString(CultureInfo.InvariantCulture)}," +
                   $"{rect.Y.ToString(CultureInfo.InvariantCulture)})" +
                   $"[{rect.Width.ToString(CultureInfo.InvariantCulture)}x" +
                   $"{rect.Height.ToString(CultureInfo.InvariantCulture)}]";
        }
    }
}
