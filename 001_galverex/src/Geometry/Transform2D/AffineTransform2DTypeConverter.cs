/*
 * Converts between AffineTransform2D and text such as "T00=1 T01=0 T02=0 T10=0 T11=1 T12=0".
 * Parsing upper-cases the input and runs one precompiled regex per coefficient, so keys may be
 * lower case, in any order and separated by anything. A key that is absent or malformed leaves
 * that coefficient NaN rather than its identity default. Writing omits NaN coefficients, so such a
 * value round-trips.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace galverex.Geometry.Transform2D
{
    public class AffineTransform2DTypeConverter : TypeConverters.TypeConverter
    {
        private const string _floatRegExp = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?";

        private static readonly string[] _axesStr = new[] { @"\bT00", @"\bT01", @"\bT02", @"\bT10", @"\bT11", @"\bT12" };

        private static readonly Regex[] _regExp;

        /// <summary>
        /// Builds each regex by putting the key and the number pattern into
        /// "#a\s*=\s*(?&lt;val&gt;#f)". The leading \b stops a key from matching inside a longer
        /// word, so "XT00=1" is not read as T00.
        /// </summary>
        static AffineTransform2DTypeConverter()
        {
            _regExp = new Regex[6];

            // all the "value" parameters are first translated to uppper case, so we don't need "IgnoreCase" here for the regojnition of abbrevs.

            for (var i = 0; i < _axesStr.Length; i++)
                _regExp[i] = new Regex(@"#a\s*=\s*(?<val>#f)".Replace("#a", _axesStr[i]).Replace("#f", _floatRegExp), RegexOptions.Compiled);
        }

        public AffineTransform2DTypeConverter()
            : base(typeof(AffineTransform2D), NamingConvention.Name) // please remind that "Affine" is derived from "AffineTransform2D"
        {
        }

        /// <summary>
        /// Example: "t00 = 2, t12=-3.5" gives T00=2, T12=-3.5 and NaN for the other four. Only the
        /// first match of each key is used, and the result is a plain AffineTransform2D, not an
        /// Affine.
        /// </summary>
        public override object ConvertFromString(string value)
        {
            value = value.ToUpper();

            var res = new[] { double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN };

            for (int i = _axesStr.Length, j = 0; j < i; j++)
            {
                var m = _regExp[j].Match(value);
                if (m.Success)
                    res[j] = double.Parse(m.Groups["val"].Value, CultureInfo.InvariantCulture);
            }
            return new AffineTransform2D(res);
        }

        public override string ConvertToString(object obj)
        {
            // Any subclass, such as Affine, Rotation, Scale or Translation, passes this check;
            // other objects throw ArgumentException.
            if (obj is AffineTransform2D)
            {
                var a = obj as AffineTransform2D;
                var res = string.Empty;
                if (!double.IsNaN(a.T00))
                    res += string.Format(CultureInfo.InvariantCulture, " T00={0}", a.T00);
                if (!double.IsNaN(a.T01))
                    res += string.Format(CultureInfo.InvariantCulture, " T01={0}", a.T01);
                if (!double.IsNaN(a.T02))
                    res += string.Format(CultureInfo.InvariantCulture, " T02={0}", a.T02);
                if (!double.IsNaN(a.T10))
                    res += string.Format(CultureInfo.InvariantCulture, " T10={0}", a.T10);
                if (!double.IsNaN(a.T11))
                    res += string.Format(CultureInfo.InvariantCulture, " T11={0}", a.T11);
                if (!double.IsNaN(a.T12))
                    res += string.Format(CultureInfo.InvariantCulture, " T12={0}", a.T12);
                return res.Trim();
            }

            throw new ArgumentException("Affine Transform expected.");
        }
    }
}
