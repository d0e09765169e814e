/*
 * Converts short values to and from text, reading decimal or 0x-prefixed hexadecimal and always
 * writing decimal.
 */
using System;

namespace galverex.TypeConverters
{
	public class Int16TypeConverter : TypeConverter
	{
		public Int16TypeConverter() : base(typeof(Int16), NamingConvention.Name)
		{ }

		public override object ConvertFromString(string value)
		{
			value = value.Trim();
			// Hex is read as a 16-bit pattern, so "0x8000" gives -32768.
			if (value.StartsWith("0x"))
				return Convert.ToInt16(value.Substring(2), 16);
			return short.Parse(value);
		}

		public override string ConvertToString(object obj)
		{
			if (obj is short s) return s.ToString();
			else throw new ArgumentException("int16 (short) expected");
		}
	}
}
