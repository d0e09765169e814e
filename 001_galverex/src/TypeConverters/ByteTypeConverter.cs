/*
 * Converts byte values to and from text, reading decimal or 0x-prefixed hexadecimal and always
 * writing decimal.
 */
using System;

namespace galverex.TypeConverters
{
	public class ByteTypeConverter : TypeConverter
	{
		public ByteTypeConverter() : base(typeof(byte), NamingConvention.Name)
		{ }

		public override object ConvertFromString(string value)
		{
			value = value.Trim();
			// Only the exact lowercase prefix "0x" selects hex, so "0xFF" gives 255 while "0XFF"
			// goes to byte.Parse.
			if (value.StartsWith("0x"))
				return Convert.ToByte(value.Substring(2), 16);
			return byte.Parse(value);
		}

		public override string ConvertToString(object obj)
		{
			if (obj is byte b) return b.ToString();
			else throw new ArgumentException("byte expected");
		}
	}
}
