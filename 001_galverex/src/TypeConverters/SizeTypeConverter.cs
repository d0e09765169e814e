/*
 * Converts Size to and from "[width x height]" with signed integers, so "[ -3 x 7 ]" gives
 * Size(-3, 7) and writes back as "[-3x7]". No match anywhere in the text throws ArgumentException,
 * and numbers beyond int range throw OverflowException from Parse.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;

namespace galverex.TypeConverters
{
    public class SizeTypeConverter : TypeConverter
    {
        private readonly Regex _regex = new Regex(@"\[\s*(?<width>[+-]?\d+)\s*x\s*(?<height>[+-]?\d+)" +
                                                  @"\s*\]\s*");

        public SizeTypeConverter()
            : base(typeof(Size), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            var match = _regex.Match(value);
            if (match.Success)
            {
                // Parse and Format here use the current culture rather than the invariant one.
                var w = int.Parse(match.Groups["width"].Value);
                var h = int.Parse(match.Groups["height"].Value);
                return new Size(w, h);
            }
            else
                throw new ArgumentException(value + " is not a valid Size definition [width x height]");
        }

        public override string ConvertToString(object obj)
        {
            Size size;
            if (obj is Size)
                size = (Size)obj;
            else
                throw new ArgumentException("Size expected");

            return string.Format("[{0}x{1}]", size.Width, size.Height);
        }
    }
}
