/*
 * Converts decimal values to and from text with the invariant culture, so the decimal separator is
 * always a period, whatever the machine's locale.
 */
using System;

namespace galverex.TypeConverters
{
	public class DecimalTypeConverter : TypeConverter
	{
		public DecimalTypeConverter() : base(typeof(decimal), NamingConvention.Name)
		{ }

		public override object ConvertFromString(string value)
		{
			return decimal.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		public override string ConvertToString(object obj)
		{
			decimal d;
			if (obj is decimal decVal)
			{
				d = decVal;
			}
			else
			{
				throw new ArgumentException("decimal expected");
			}

			return d.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
