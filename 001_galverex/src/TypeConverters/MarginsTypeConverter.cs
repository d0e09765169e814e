/*
 * Converts print Margins to and from four comma-separated integers in left, right, top, bottom
 * order.
 */
using System;
using System.Drawing.Printing;
using System.Text.RegularExpressions;

namespace galverex.TypeConverters
{
	public class MarginsTypeConverter : TypeConverter
	{
		/// <summary>
		/// The pattern is not anchored, so the four numbers can sit inside longer text: "m: 10, 20,
		/// 5, 5" matches, and spaces around commas are allowed.
		/// </summary>
		private readonly Regex _regex = new Regex(@"\s*(?<left>[+-]?\d+)\s*,\s*(?<right>[+-]?\d+)\s*,\s*(?<top>[+-]?\d+)\s*,\s*(?<bottom>[+-]?\d+)\s*");
		public MarginsTypeConverter() : base(typeof(Margins), NamingConvention.Name)
		{ }

		public override object ConvertFromString(string value)
		{
			Match m = _regex.Match(value);
			if (m.Success)
			{
				int left = int.Parse(m.Groups["left"].Value);
				int right = int.Parse(m.Groups["right"].Value);
				int top = int.Parse(m.Groups["top"].Value);
				int bottom = int.Parse(m.Groups["bottom"].Value);
				return new Margins(left, right, top, bottom);
			}
			else throw new ArgumentException(value + " is not a valid Margin definition (left, right, top, bottom)");
		}

		public override string ConvertToString(object obj)
		{
			// Output has no spaces, for example "10,20,5,5", which the regex reads back.
			if (obj is Margins margin) return $"{margin.Left},{margin.Right},{margin.Top},{margin.Bottom}";
			else throw new ArgumentException("Margin expected");
		}
	}
}
