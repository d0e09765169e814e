/*
 * Converts Point values to and from an integer pair written as "(x,y)".
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;

namespace galverex.TypeConverters
{
	public class PointTypeConverter : TypeConverter
	{
		/// <summary>
		/// Spaces around the numbers are allowed and signs are optional, so "( -3 , 4 )" gives (-3,
		/// 4); any text before the parenthesis is ignored.
		/// </summary>
		private readonly Regex _regex = new Regex(@"\(\s*(?<x>[+-]?\d+)\s*,\s*(?<y>[+-]?\d+)\s*\)\s*");
		public PointTypeConverter() : base(typeof(Point), NamingConvention.Name)
		{ }

		public override object ConvertFromString(string value)
		{
			Match m = _regex.Match(value);
			if (m.Success)
			{
				int x = int.Parse(m.Groups["x"].Value);
				int y = int.Parse(m.Groups["y"].Value);
				return new Point(x, y);
			}
			else throw new ArgumentException(value + " is not a valid Point definition (x,y)");
		}

		public override string ConvertToString(object obj)
		{
			Point pt;
			if (obj is Point point)
			{
				pt = point;
			}
			else
			{
				throw new ArgumentException("Point expected");
			}

			// Writes with no spaces, for example "(-3,4)", which the regex parses back.
			return $"({pt.X},{pt.Y})";
		}
	}
}
