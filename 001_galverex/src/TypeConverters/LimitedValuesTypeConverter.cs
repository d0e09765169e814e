/*
 * Offers a drop-down list of T values to a property editor, either as a fixed sequence or as one
 * computed again on each request, and can make the list exclusive or allow free text. String input
 * is parsed by the converter that ParameterNode.GetTypeConverter returns for T.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using galverex.Serialization.ParameterNodes;

namespace galverex.TypeConverters
{
	public class LimitedValuesTypeConverter<T> : System.ComponentModel.TypeConverter
	{
		private readonly Func<IEnumerable<T>> _valueGetter;
		private readonly IEnumerable<T> _defaultValues;
		/// <summary>
		/// Wraps the fixed values as a getter, so GetStandardValues has just one path for both
		/// constructors.
		/// </summary>
		private IEnumerable<T> _defaultGetter()
		{
			return _defaultValues;
		}

		private readonly bool _isExclusive = true;

		/// <summary>
		/// When no converter exists for T, string conversion is reported as unsupported and left to
		/// the base class.
		/// </summary>
		private ITypeConverter _tc;
		protected LimitedValuesTypeConverter(bool isExclusive, Func<IEnumerable<T>> valueGetter)
		{
			_isExclusive = isExclusive;
			_valueGetter = valueGetter;
			_tc = ParameterNode.GetTypeConverter(typeof(T));
		}

		protected LimitedValuesTypeConverter(bool isExclusive, IEnumerable<T> values)
		{
			_isExclusive = isExclusive;
			_defaultValues = values;
			_valueGetter = _defaultGetter;
			_tc = ParameterNode.GetTypeConverter(typeof(T));
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return _isExclusive;
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return _tc != null;
			else return base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			if (value is string && _tc != null)
				return _tc.ConvertFromString(value as string);
			return base.ConvertFrom(context, culture, value);
		}
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// The getter runs on every request, so a supplied function can return a different list
			// each time.
			return new StandardValuesCollection(_valueGetter().ToArray());
		}
	}
}
