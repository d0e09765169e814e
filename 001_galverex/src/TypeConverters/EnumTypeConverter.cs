/*
 * Converts a given enum type to and from member names and rejects non-enum types at construction;
 * the generic subclass only supplies typeof(T).
 */
using System;
using System.ComponentModel;

namespace galverex.TypeConverters
{
	/// <seealso href="https://www.c-sharpcorner.com/article/enumconverter-in-c-sharp/">EnumConverter in C#</seealso>
	public class EnumTypeConverter : TypeConverter
	{
		public EnumTypeConverter(Type enumType) : this(enumType, NamingConvention.FullName)
		{ }

		public EnumTypeConverter(Type enumType, NamingConvention namingConvention) : base(enumType, namingConvention)
		{
			if (!enumType.IsEnum)
				throw new Exception("Type must be an enumeration");
		}

		private object ConvertStringToEnumElement(string text)
		{
			try
			{
				// Parsing is case-sensitive, and any failure is rethrown as ArgumentException with
				// the original exception kept as the inner exception.
				return Enum.Parse(LinkedType, text, false);
			}
			catch (Exception e)
			{
				throw new ArgumentException("No enum element corresponds to the given text", e);
			}
		}

		public override object ConvertFromString(string value)
		{
			return ConvertStringToEnumElement(value);
		}

		public override string ConvertToString(object obj)
		{
			// The runtime type must equal the linked enum exactly, so a value of any other enum
			// type is refused.
			if (!obj.GetType().Equals(LinkedType))
				throw new ArgumentException(LinkedType.Name + " expected");
			return obj.ToString();
		}
	}

	public class EnumTypeConverter<T> : EnumTypeConverter
		where T : struct
	{
		public EnumTypeConverter() : this(NamingConvention.FullName)
		{ }

		public EnumTypeConverter(NamingConvention namingConvention) : base(typeof(T), namingConvention)
		{ }

	}
}
