/*
 * Parses a Color from colon-separated text with one to four parts and writes it back in the
 * shortest of those forms, so named and opaque colors round-trip compactly.
 */
using System;
using System.Drawing;

namespace galverex.TypeConverters
{
	public class ColorTypeConverter : TypeConverter
	{
		public ColorTypeConverter() : base(typeof(Color), NamingConvention.Name)
		{ }

		public override object ConvertFromString(string value)
		{
			string[] colorComponents = value.Split(':');
			int a, r, g, b;
			switch (colorComponents.Length)
			{
				case 1:
					// A single integer is taken as a packed ARGB value, and any other single part
					// is looked up as a color name.
					if (int.TryParse(value.Trim(), out int val)) return Color.FromArgb(val);
					return Color.FromName(value.Trim());
				case 2:
					a = Convert.ToInt32(colorComponents[0].Trim());
					// Two parts put an alpha on a named color, so "128:Red" gives Red at about
					// half opacity.
					return Color.FromArgb(a, Color.FromName(colorComponents[1].Trim()));
				case 3:
					r = Convert.ToInt32(colorComponents[0].Trim());
					g = Convert.ToInt32(colorComponents[1].Trim());
					b = Convert.ToInt32(colorComponents[2].Trim());
					return Color.FromArgb(r, g, b);
				case 4:
					a = Convert.ToInt32(colorComponents[0].Trim());
					r = Convert.ToInt32(colorComponents[1].Trim());
					g = Convert.ToInt32(colorComponents[2].Trim());
					b = Convert.ToInt32(colorComponents[3].Trim());
					return Color.FromArgb(a, r, g, b);
				default:
					throw new FormatException("Invalid Color format: " + value);
			}
		}

		public override string ConvertToString(object obj)
		{
			if (obj is Color color)
			{
				if (color.IsNamedColor) return color.Name;

				// Opaque colors drop the alpha: A=255 with R=10, G=20, B=30 writes "10:20:30",
				// which the three-part case reads back.
				if (color.A == 255) return $"{color.R}:{color.G}:{color.B}";
				return $"{color.A}:{color.R}:{color.G}:{color.B}";
			}
			else throw new ArgumentException("Color expected");
		}
	}
}
