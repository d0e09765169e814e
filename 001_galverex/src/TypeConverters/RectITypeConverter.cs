/*
 * Converts any integer rectangle type T that has a parameterless constructor to and from the text
 * form "(x,y)[width x height]". Parsing builds T from the four captured integers, and writing
 * emits the same form without spaces. So "( 3, -4 )[10 x 20]" reads as X 3, Y -4, Width 10, Height
 * 20, and writes back as "(3,-4)[10x20]".
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using galverex.Geometry;

namespace galverex.TypeConverters
{
    public class RectITypeConverter<T> : TypeConverter where T : IRectangle<int>, new()
    {
        private const string ImaginaryPartPattern = @"[-+]?[0-9]+";
        private const string ComplecNumberPatern = @"\(\s*" +
                                                     @"(?<x>#i)\s*," +
                                                     @"\s*(?<y>#i)\s*" +
                                                     @"\)\s*\[\s*(?<width>#i)\s*x\s*(?<height>#i)\s*\]";

        /// <summary>
        /// Every #i in the template is replaced by the signed integer pattern, so all four fields,
        /// width and height included, accept a sign.
        /// </summary>
        private static readonly Regex _regex = new(ComplecNumberPatern.Replace("#i", ImaginaryPartPattern), RegexOptions.Compiled);

        public RectITypeConverter(NamingConvention namingConvention)
            : base(typeof(T), namingConvention)
        {
        }

        public override object ConvertFromString(string value)
        {
            // The match is not anchored, so text before or after the rectangle is ignored.
            var match = _regex.Match(value);
            if (match.Success)
            {
                // The regex guarantees digits, but a value beyond int range still makes Parse
                // throw OverflowException.
                var x = int.Parse(match.Groups["x"].Value, CultureInfo.InvariantCulture);
                var y = int.Parse(match.Groups["y"].Value, CultureInfo.InvariantCulture);
                var w = int.Parse(match.Groups["width"].Value, CultureInfo.InvariantCulture);
                var h = int.Parse(match.Groups["height"].Value, CultureInfo.InvariantCulture);
                var rect = new T
                {
                    X = x,
                    Y = y,
                    Width = w,
                    Height = h
                };
                return rect;
            }
            throw new ArgumentException($"{value} is not a valid IRectangle<int> definition (x,y)[width x height]");
        }

        public override string ConvertToString(object obj)
        {
            var rect = obj as IRectangle<int>;
            if (rect == null)
                throw new ArgumentException("IRectangle<int> expected");
            var x = rect.X.ToString(CultureInfo.InvariantCulture);
            var y = rect.Y.ToString(CultureInfo.InvariantCulture);
            var w = rect.Width.ToString(CultureInfo.InvariantCulture);
            var h = rect.Height.ToString(CultureInfo.InvariantCulture);
            return $"({x},{y})[{w}x{h}]";
        }
    }
}
