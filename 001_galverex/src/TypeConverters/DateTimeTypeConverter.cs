/*
 * Writes DateTime values as invariant MM/dd/yyyy text, adding milliseconds and a '#'-separated
 * count of leftover ticks when needed, and parses that form back.
 */
using System;

namespace galverex.TypeConverters
{
	public class DateTimeTypeConverter : TypeConverter
	{
		public DateTimeTypeConverter() : base(typeof(DateTime), NamingConvention.Name)
		{ }

		public override object ConvertFromString(string value)
		{
			string[] components = value.Split('#');
			DateTime dt = Convert.ToDateTime(components[0].Trim(), System.Globalization.CultureInfo.InvariantCulture);

			// The tick suffix is added after parsing, which restores precision below a millisecond
			// that the text part cannot hold.
			if (components.Length > 1)
				dt = dt.AddTicks(long.Parse(components[1]));

			return dt;
		}

		public override string ConvertToString(object obj)
		{
			if (obj is DateTime dt)
			{
				if (dt.Millisecond == 0)
					return dt.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

				// Rebuilding from components cuts the value to whole milliseconds, so the
				// difference is the 0 to 9999 remaining ticks; a seconds fraction of .1234567
				// writes ".123#4567".
				DateTime date = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
				TimeSpan ticks = dt - date;
				string text = dt.ToString("MM/dd/yyyy HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
				if (ticks.Ticks != 0)
					text += "#" + ticks.Ticks.ToString();

				return text;
			}
			else throw new ArgumentException("DateTime expected");
		}
	}
}
