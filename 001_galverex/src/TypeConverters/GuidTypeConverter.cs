/*
 * Converts Guid values to and from text; Guid.Parse accepts the common hyphen, brace and
 * plain-digit forms, and output uses the hyphenated form.
 */
using System;

namespace galverex.TypeConverters
{
	public class GuidTypeConverter : TypeConverter
	{
		public GuidTypeConverter() : base(typeof(Guid), NamingConvention.Name)
		{ }

		public override object ConvertFromString(string value)
		{
			return Guid.Parse(value);
		}

		public override string ConvertToString(object obj)
		{
			if (obj is Guid g) return g.ToString();
			else throw new ArgumentException("Guid expected");
		}
	}
}
