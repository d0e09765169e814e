/*
 * Parses and formats BoolCoordinate as text such as "X=True RotZ=True". Parsing searches the whole
 * input separately for each of the six axis names with a case-insensitive pattern, so order and
 * separators don't matter and missing axes stay false. Formatting writes only the axes that are
 * true, which lets its output parse back to the same flags.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using galverex.TypeConverters;

namespace galverex.Geometry
{
    public class BoolCoordinateTypeConverter : TypeConverter
    {
        /// <summary>
        /// The leading \b keeps \bx from matching the x inside "rotx", because the preceding t is a
        /// word character.
        /// </summary>
        private static readonly string[] _axesStr;
        private static readonly Regex[] _regExp;

        static BoolCoordinateTypeConverter()
        {
            _axesStr = new[] { @"\bx", @"\by", @"\bz", @"\brotx", @"\broty", @"\brotz" };
            _regExp = new Regex[6];
            for (int i = 0; i < _axesStr.Length; i++)
                _regExp[i] = new Regex("#a\\s*=\\s*(?<val>(true|false))".Replace("#a", _axesStr[i]),
                                       RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        public BoolCoordinateTypeConverter()
            : base(typeof(BoolCoordinate), NamingConvention.Name)
        { }

        public override object ConvertFromString(string value)
        {
            var vals = new bool[_axesStr.Length];

            for (int i = 0, len = _axesStr.Length; i < len; i++)
            {
                // Only the first match for each axis counts, so a repeated axis keeps its first
                // value. A null input makes Regex.Match throw.
                Match match = _regExp[i].Match(value);
                if (match.Success)
                    vals[i] = bool.Parse(match.Groups["val"].Value);
            }
            // Axes with no match keep the array's default of false, so an empty string yields all
            // false.
            return new BoolCoordinate(vals);
        }
        public override string ConvertToString(object obj)
        {
            if (obj is BoolCoordinate)
            {
                BoolCoordinate bc = obj as BoolCoordinate;
                // False axes are skipped, so an all-false coordinate formats as an empty string,
                // which parses back to all false.
                string c = string.Empty;
                if (bc.X)
                    c += string.Format(CultureInfo.InvariantCulture, " X={0}", bc.X);
                if (bc.Y)
                    c += string.Format(CultureInfo.InvariantCulture, " Y={0}", bc.Y);
                if (bc.Z)
                    c += string.Format(CultureInfo.InvariantCulture, " Z={0}", bc.Z);
                if (bc.RotX)
                    c += string.Format(CultureInfo.InvariantCulture, " RotX={0}", bc.RotX);
                if (bc.RotY)
                    c += string.Format(CultureInfo.InvariantCulture, " RotY={0}", bc.RotY);
                if (bc.RotZ)
                    c += string.Format(CultureInfo.InvariantCulture, " RotZ={0}", bc.RotZ);

                // Trim removes the leading space that the first written entry carries.
                return c.Trim();
            }

            throw new ArgumentException("BoolCoordinate expected.");
        }
    }
}
