/*
 * Converts long values to and from text, reading decimal or 0x-prefixed hexadecimal and always
 * writing decimal.
 */
using System;

namespace galverex.TypeConverters
{
	public class Int64TypeConverter : TypeConverter
	{
		public Int64TypeConverter() : base(typeof(Int64), NamingConvention.Name)
		{ }

		public override object ConvertFromString(string value)
		{
			value = value.Trim();
			// Hex digits are read as a 64-bit pattern, so "0xFFFFFFFFFFFFFFFF" gives -1.
			if (value.StartsWith("0x"))
				return Convert.ToInt64(value.Substring(2), 16);
			return long.Parse(value);
		}
		public override string ConvertToString(object obj)
		{
			long l;
			if (obj is long lVal)
			{
				l = lVal;
			}
			else
			{
				throw new ArgumentException("int64 (long) expected");
			}

			return l.ToString();
		}
	}
}
