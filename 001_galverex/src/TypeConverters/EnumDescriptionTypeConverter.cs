/*
 * Shows enum members in a property editor by their DescriptionAttribute text, falling back to the
 * member name, and maps that text back to the enum value. It extends LimitedEnumTypeConverter, so
 * the values on offer are the supplied ones, or all members, minus any the base hides.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace galverex.TypeConverters
{
	public class EnumDescriptionTypeConverter<T> : LimitedEnumTypeConverter<T>
	{
		public EnumDescriptionTypeConverter(params T[] supportedValues) : base(supportedValues)
		{ }

		public EnumDescriptionTypeConverter() : base(typeof(T).GetEnumValues().Cast<T>().ToArray())
		{ }

		private static string GetEnumDisplayName(Enum value)
		{
			DescriptionAttribute[] attributes = (DescriptionAttribute[])
				value.GetType()
					.GetField(value.ToString())
					.GetCustomAttributes(typeof(DescriptionAttribute), false);
			if (attributes.Length == 0)
				return value.ToString();
			else
				return attributes[0].Description;
		}

		private static string GetEnumDisplayName(Type value, string name)
		{
			DescriptionAttribute[] attributes = (DescriptionAttribute[])
				value.GetField(name)
					.GetCustomAttributes(typeof(DescriptionAttribute), false);
			if (attributes.Length == 0)
				return name;
			else
				return attributes[0].Description;
		}

		/// <summary>
		/// Public fields are checked in order, and a field matches when its first Description or
		/// its name equals the text.
		/// </summary>
		private static object GetEnumValue(Type value, string displayName)
		{
			foreach (FieldInfo f in value.GetFields())
			{
				DescriptionAttribute[] attributes = (DescriptionAttribute[])
				f.GetCustomAttributes(typeof(DescriptionAttribute), false);
				if (attributes.Length != 0 && attributes[0].Description == displayName)
				{
					// Enum members are static fields, so GetValue ignores its argument and returns
					// the member's value.
					return f.GetValue(f.Name);
				}
				else if (f.Name == displayName)
				{
					return f.GetValue(f.Name);
				}
			}
			// When nothing matches, the input string itself is returned rather than an enum value.
			return displayName;
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (value is Enum e && destinationType == typeof(string))
			{
				return GetEnumDisplayName(e);
			}
			else if (value is string s && destinationType == typeof(string))
			{
				// A string is treated as a member name and mapped to that member's description.
				return GetEnumDisplayName(EnumType, s);
			}
			else
				return base.ConvertTo(context, culture, value, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string s)
			{
				return GetEnumValue(EnumType, s);
			}
			else if (value is Enum e)
			{
				// An enum passed in is answered with its display string, not with a value.
				return GetEnumDisplayName(e);
			}
			else
				return base.ConvertFrom(context, culture, value);
		}
	}
}
