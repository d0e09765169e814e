/*
 * Converts float values to and from text with the invariant culture, so the separator is a period
 * on every locale.
 */
using System;

namespace galverex.TypeConverters
{
	public class FloatTypeConverter : TypeConverter
	{
		public FloatTypeConverter() : base(typeof(float), NamingConvention.Name)
		{ }

		public override object ConvertFromString(string value)
		{
			return float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		public override string ConvertToString(object obj)
		{
			float f;
			if (obj is float fVal)
			{
				f = fVal;
			}
			else
			{
				throw new ArgumentException("float expected");
			}

			return f.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
