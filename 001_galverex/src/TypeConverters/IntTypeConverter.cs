/*
 * Converts int values to and from text, accepting 0x-prefixed hexadecimal input, and also writes
 * enum values as their numbers.
 */
using System;

namespace galverex.TypeConverters
{
	public class IntTypeConverter : TypeConverter
	{
		public IntTypeConverter() : base(typeof(int), NamingConvention.Name)
		{ }

		public override object ConvertFromString(string value)
		{
			if (value == null)
			{
				// A null string yields null rather than an int.
				return null;
			}

			value = value.Trim();
			if (value.StartsWith("0x"))
				return Convert.ToInt32(value.Substring(2), 16);
			return int.Parse(value);
		}

		public override string ConvertToString(object obj)
		{
			if (obj is int intVal)
			{
				return intVal.ToString();
			}
			else if (obj.GetType().IsEnum)
			{
				// Unboxing to int succeeds for enums whose underlying type is int.
				return ((int)obj).ToString();
			}
			else
			{
				throw new ArgumentException("int or enum expected");
			}
		}
	}
}
