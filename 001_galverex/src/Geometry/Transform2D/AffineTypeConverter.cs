/*
 * Does the same text conversion as AffineTransform2DTypeConverter, but for the Affine subclass.
 * Parsing upper-cases the input, matches each of the six keys with its own precompiled regex and
 * leaves unmatched coefficients NaN. Writing lists the non-NaN coefficients as KEY=value pairs in
 * invariant culture.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace galverex.Geometry.Transform2D
{
    public class AffineTypeConverter : TypeConverters.TypeConverter // e.g. we would convert "[-+]?[0-9]*[.,]?[0-9]+([eE][-+]?[0-9]+)?" to Affine. "pi" and "[-,+,**,/,*]" are not yet supported.
    {
        private const string _floatRegExp = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?";

        private static readonly string[] _axesStr = new[] { @"\bT00", @"\bT01", @"\bT02", @"\bT10", @"\bT11", @"\bT12" };

        private static readonly Regex[] _regExp;

        /// <summary>
        /// Each regex is the key with a leading word boundary, then optional spaces around "=",
        /// then a named number group; the boundary keeps a key from matching inside a longer
        /// identifier.
        /// </summary>
        static AffineTypeConverter()
        {
            _regExp = new Regex[6];

            // all the "value" parameters are first translated to uppper case, so we don't need "IgnoreCase" here for the regojnition of abbrevs.

            for (var i = 0; i < _axesStr.Length; i++)
                _regExp[i] = new Regex(@"#a\s*=\s*(?<val>#f)".Replace("#a", _axesStr[i]).Replace("#f", _floatRegExp), RegexOptions.Compiled);
        }

        public AffineTypeConverter()
            : base(typeof(Affine), NamingConvention.Name)
        {
        }

        /// <summary>
        /// Example: "T01=0.5 T02=1e3" gives T01=0.5, T02=1000 and NaN for the rest; because the
        /// input is upper-cased first, the exponent letter may be e or E.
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
            return new Affine(res);
        }

        public override string ConvertToString(object obj)
        {
            // Only Affine instances pass. Rotation, Scale and Translation derive from
            // AffineTransform2D rather than Affine, so they, like a plain AffineTransform2D, throw
            // ArgumentException.
            if (obj is Affine)
            {
                var a = obj as Affine;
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
