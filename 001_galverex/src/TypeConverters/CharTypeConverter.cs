/*
 * Converts a char to and from a one-character string, and turns a null input string into null
 * instead of a char.
 */
using System;

namespace galverex.TypeConverters
{
	public class CharTypeConverter : TypeConverter
	{
		public CharTypeConverter() : base(typeof(char), NamingConvention.Name)
		{ }

		public override object ConvertFromString(string value)
		{
			if (value == null)
			{
				return null;
			}

			// char.Parse throws unless the string holds exactly one character, and surrounding
			// spaces are not trimmed first.
			return char.Parse(value);
		}

		public override string ConvertToString(object obj)
		{
			char c;
			if (obj is char cVal)
			{
				c = cVal;
			}
			else
			{
				throw new ArgumentException("char expected");
			}

			return c.ToString();
		}
	}
}
