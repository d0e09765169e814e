/*
 * Adapts a TypeConverter T from this namespace to the component-model converter that property
 * grids use, keeping the expandable sub-property view of ExpandableObjectConverter while string
 * conversion goes through T.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace galverex.TypeConverters
{
	public class ExpandableTypeConverter<T> : ExpandableObjectConverter where T : TypeConverter, new()
	{
		private readonly T _tc = new T();
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == _tc.LinkedType || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Only values whose runtime type is exactly the linked type are formatted by T; null
			// and every other value go to the base converter.
			if (destinationType == typeof(string) && value != null && value.GetType() == _tc.LinkedType)
			{
				return _tc.ConvertToString(value);
			}
			else
				return base.ConvertTo(context, culture, value, destinationType);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// Every string is passed to T, so its parse exceptions reach the caller.
			if (value is string text)
			{
				return _tc.ConvertFromString(text);
			}
			else return base.ConvertFrom(context, culture, value);
		}
	}
}
