using System;
using System.Drawing;

namespace galverex.TypeConverters
{
	public class FontTypeConverter : TypeConverter
	{
		/// <summary>
		/// Uses the framework Font converter; reading and writing both go through the invariant
		/// culture.
		/// </summary>
		private System.ComponentModel.TypeConverter tc = System.ComponentModel.TypeDescriptor.GetConverter(typeof(Font));

		public FontTypeConverter() : base(typeof(Font), NamingConvention.Name)
		{ }

		public override object ConvertFromString(string value)
		{
			return (Font)tc.ConvertFromInvariantString(value);
		}

		public override string ConvertToString(object obj)
		{
			if (obj is Font font) return tc.ConvertToInvariantString(font);
			else throw new ArgumentException("Font expected");
		}
	}
}
