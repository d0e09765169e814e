/*
 * Converts System.Drawing.Rectangle to and from "(x,y)[width x height]", with integer fields
 * parsed and written in invariant culture. The first match anywhere in the text is used, and no
 * match throws ArgumentException.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;

namespace galverex.TypeConverters
{
    public class RectangleTypeConverter : TypeConverter
    {
        private readonly Regex _regex;

        public RectangleTypeConverter()
            : base(typeof(Rectangle), NamingConvention.Name)
        {
            // Position values may carry a sign, but width and height take digits only. So
            // "(1,-2)[30 x 40]" parses to Rectangle(1, -2, 30, 40), while "[-30 x 40]" fails to
            // match.
            const string pattern = @"\(\s*" +
                                    @"(?<x>[-+]?\d+)\s*," +
                                    @"\s*(?<y>[-+]?\d+)\s*" +
                                    @"\)\s*\[\s*(?<width>\d+)\s*x\s*(?<height>\d+)\s*\]";

            _regex = new Regex(pattern);
        }

        public override object ConvertFromString(string value)
        {
            var match = _regex.Match(value);
            if (match.Success)
            {
                // Digits that overflow int make Parse throw OverflowException rather than
                // ArgumentException.
                var x = int.Parse(match.Groups["x"].Value, CultureInfo.InvariantCulture);
                var y = int.Parse(match.Groups["y"].Value, CultureInfo.InvariantCulture);
                var w = int.Parse(match.Groups["width"].Value, CultureInfo.InvariantCulture);
                var h = int.Parse(match.Groups["height"].Value, CultureInfo.InvariantCulture);
                return new Rectangle(x, y, w, h);
            }
            throw new ArgumentException(
                value + " is not a valid Rectangle definition (x,y)[width x height]");
        }

        public override string ConvertToString(object obj)
        {
            if (obj is Rectangle)
            {
                var rect = (Rectangle) obj;
                // Output has no spaces, for example "(1,-2)[30x40]".
                return $"({rect.X.ToString(CultureInfo.InvariantCulture)},{rect.Y.ToString(CultureInfo.InvariantCulture)})" +
                       $"[{rect.Width.ToString(CultureInfo.InvariantCulture)}x{rect.Height.ToString(CultureInfo.InvariantCulture)}]";
            }
            throw new ArgumentException("Rectangle expected");
        }
    }
}
