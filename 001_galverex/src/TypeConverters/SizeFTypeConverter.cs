/*
 * Converts SizeF to and from "[width x height]" with floating-point values in invariant culture.
 * For example, "[2.5 x 1e2]" reads as width 2.5 and height 100, and writes back as "[2.5x100]".
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;

namespace galverex.TypeConverters
{
    public class SizeFTypeConverter : TypeConverter
    {
        private readonly Regex _regex;

        public SizeFTypeConverter()
            : base(typeof(SizeF), NamingConvention.Name)
        {
            // Each number allows a sign, an optional fraction and an exponent. The match may start
            // anywhere in the text, so surrounding characters are ignored.
            const string pattern = @"\[\s*" +
                                    @"(?<width>[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?)\s*x\s*(?<height>[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?)" +
                                    @"\s*\]\s*";

            _regex = new Regex(pattern);
        }

        public override object ConvertFromString(string value)
        {
            var match = _regex.Match(value);
            if (match.Success)
            {
                var w = float.Parse(match.Groups["width"].Value, CultureInfo.InvariantCulture);
                var h = float.Parse(match.Groups["height"].Value, CultureInfo.InvariantCulture);
                return new SizeF(w, h);
            }
            else
                throw new ArgumentException(value + " is not a valid SizeF definition [width x height]");
        }

        public override string ConvertToString(object obj)
        {
            SizeF size;
            if (obj is SizeF)
                size = (SizeF)obj;
            else
                throw new ArgumentException("SizeF expected");

            // Invariant culture keeps the dot separator the parser expects, whatever the current
            // culture.
            return string.Format("[{0}x{1}]",
                                 size.Width.ToString(CultureInfo.InvariantCulture),
                                 size.Height.ToString(CultureInfo.InvariantCulture));
        }
    }
}
