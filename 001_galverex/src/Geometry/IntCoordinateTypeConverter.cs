using System;
using System.Globalization;
using System.Text.RegularExpressions;
using galverex.TypeConverters;

namespace galverex.Geometry
{
    /// <summary>
    /// Integer form of CoordinateTypeConverter: "X=1 Y=2 ... RotZ=6". All six axes are written;
    /// an axis missing from the text reads as 0, since IntCoordinate has no NaN.
    /// </summary>
    public class IntCoordinateTypeConverter : TypeConverter
    {
        private const string _intRegExp = @"[-+]?[0-9]+";
        /// <summary>
        /// \b stops "x" from matching inside "rotx". The names are lowercase because the input is
        /// lowered first.
        /// </summary>
        private static readonly string[] _axesStr = new[] { @"\bx", @"\by", @"\bz", @"\brotx", @"\broty", @"\brotz" };
        private static readonly Regex[] _regExp;

        static IntCoordinateTypeConverter()
        {
            _regExp = new Regex[6];
            for (int i = 0; i < _axesStr.Length; i++)
                _regExp[i] = new Regex(@"#a\s*=\s*(?<val>#f)".Replace("#a", _axesStr[i]).Replace("#f", _intRegExp), RegexOptions.Compiled);
        }

        public IntCoordinateTypeConverter() : base(typeof(IntCoordinate), NamingConvention.Name) { }

        public override object ConvertFromString(string value)
        {
            // Lowering makes axis names case-insensitive; for example, "RotX=3" matches \brotx.
            value = value.ToLower();

            int[] values = new int[6];
            for (int i = 0; i < _axesStr.Length; i++)
            {
                var mR = _regExp[i].Match(value);
                if (mR.Success)
                    values[i] = int.Parse(mR.Groups["val"].Value, CultureInfo.InvariantCulture);
            }
            // Axes not found in the text stay 0.
            return new IntCoordinate(values);
        }

        public override string ConvertToString(object obj)
        {
            if (obj is IntCoordinate c)
                return string.Format(CultureInfo.InvariantCulture, "X={0} Y={1} Z={2} RotX={3} RotY={4} RotZ={5}", c.X, c.Y, c.Z, c.RotX, c.RotY, c.RotZ);

            throw new ArgumentException("IntCoordinate expected.");
        }
    }
}
