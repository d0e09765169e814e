/*
 * Converts PointF values to and from a pair of floats in parentheses, using the invariant culture
 * in both directions.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;

namespace galverex.TypeConverters
{
	public class PointFTypeConverter : TypeConverter
	{
		private readonly Regex _regex;
		public PointFTypeConverter() : base(typeof(PointF), NamingConvention.Name)
		{
			// A signed number with an optional fraction and exponent, so "(1.5, -2e3)" yields
			// x=1.5 and y=-2000.
			const string f = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?";
			// The start is not anchored, so any text before the opening parenthesis is ignored.
			const string c = @"\(\s*(?<x>" + f + @")\s*,\s*(?<y>" + f + @")\s*\)\s*";
			_regex = new Regex(c);
		}

		public override object ConvertFromString(string value)
		{
			Match m = _regex.Match(value);
			if (m.Success)
			{
				float x = float.Parse(m.Groups["x"].Value, System.Globalization.CultureInfo.InvariantCulture);
				float y = float.Parse(m.Groups["y"].Value, System.Globalization.CultureInfo.InvariantCulture);
				return new PointF(x, y);
			}
			else throw new ArgumentException(value + " is not a valid PointF definition (x,y)");
		}

		public override string ConvertToString(object obj)
		{
			PointF pt;
			if (obj is PointF ptVal)
			{
				pt = ptVal;
			}
			else
			{
				throw new ArgumentException("PointF expected");
			}

			// Invariant formatting keeps the period as the separator, so the comma between the
			// coordinates cannot be confused with a decimal mark.
			return string.Format("({0},{1})",
				pt.X.ToString(System.Globalization.CultureInfo.InvariantCulture),
				pt.Y.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}
	}
}
