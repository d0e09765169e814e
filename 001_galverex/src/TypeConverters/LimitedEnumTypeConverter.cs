/*
 * Limits the values an enum editor offers to a given list, or to all members, and drops any member
 * marked [Browsable(false)]; string input is also accepted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace galverex.TypeConverters
{
	public class LimitedEnumTypeConverter<T> : EnumConverter
	{
		private readonly T[] _standardValues = new T[0];
		public LimitedEnumTypeConverter() : this(typeof(T).GetEnumValues().Cast<T>().ToArray())
		{ }

		public LimitedEnumTypeConverter(params T[] standardValues) : base(typeof(T))
		{
			List<T> maskedvalues = new List<T>(standardValues);
			foreach (T val in standardValues)
			{
				// Each value is looked up as a field by its name so that its BrowsableAttribute
				// can be read.
				BrowsableAttribute[] attributes = (BrowsableAttribute[])
				typeof(T).GetField(val.ToString())
				.GetCustomAttributes(typeof(BrowsableAttribute), false);
				if (attributes.Length != 0 && !attributes[0].Browsable)
				{
					maskedvalues.Remove(val);
				}
			}
			_standardValues = maskedvalues.ToArray();
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context,
		  Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// The filtered array is fixed at construction, so every call returns the same choices.
			return new StandardValuesCollection(_standardValues);
		}
	}
}
