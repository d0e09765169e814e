/*
 * Converts double values to and from text with the invariant culture, so "1.5" parses the same on
 * every locale and output always uses a period.
 */
using System;

namespace galverex.TypeConverters
{
	public class DoubleTypeConverter : TypeConverter
	{
		public DoubleTypeConverter() : base(typeof(double), NamingConvention.Name)
		{ }

		public override object ConvertFromString(string value)
		{
			return double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		public override string ConvertToString(object obj)
		{
			double d;
			if (obj is double val)
			{
				d = val;
			}
			else
			{
				throw new ArgumentException("double expected");
			}

			return d.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
