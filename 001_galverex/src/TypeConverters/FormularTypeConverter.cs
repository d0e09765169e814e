/*
 * Lets a numeric property take either a number or a small arithmetic expression, evaluates it as a
 * double and then casts it to the edited property's type. Parsing is tried in three stages of
 * increasing cost: a plain number, one binary operation matched by regex, and then the general
 * formula parser.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;

namespace galverex.TypeConverters
{
	public class FormularTypeConverter : System.ComponentModel.TypeConverter
	{
		/// <summary>
		/// A signed number with an optional fraction and exponent, put in place of both #f
		/// placeholders below.
		/// </summary>
		private const string NumericPattern = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?";
		private const string RegexPattern = @"^\s*(?<a>#f)\s*(?<op>[\+\-\*/\^])\s*(?<b>#f)\s*$";
		/// <summary>
		/// Compiled once and shared by every instance, since the pattern never changes.
		/// </summary>
		static readonly Regex _r = new Regex(RegexPattern.Replace("#f", NumericPattern), RegexOptions.Compiled);


		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType.Equals(typeof(string)) || base.CanConvertFrom(context, sourceType);
		}

		private object ChangeType(double value, Type destType)
		{
			// int and long use Math.Round, which rounds halves to even, so 2.5 becomes 2; float
			// narrows, and any other type such as decimal gets the double.
			if (destType == typeof(int))
				return (int)Math.Round(value);
			if (destType == typeof(long))
				return (long)Math.Round(value);
			if (destType == typeof(float))
				return (float)value;
			return value;
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string s)
			{
				// Destination is the edited property's type; without a context it is double.
				Type destType = context?.PropertyDescriptor?.PropertyType ?? typeof(double);

				// Empty text yields NaN whatever the destination type is.
				if (s == null || s.Length == 0)
					return double.NaN;

				// 1st try parsing the string as a numeric value, if that fails try to use the Mathematical parser
				try
				{
					return ChangeType(double.Parse(s, CultureInfo.InvariantCulture), destType);
				}
				catch
				{
					try
					{
						// faster parsing for binary operations: 3 * 5
						Match m = _r.Match(s);
						// "2 ^ 10" captures a=2, op=^ and b=10 and yields 1024; a failed match
						// throws, which sends the text on to the formula parser.
						if (m.Success)
						{
							double a = double.Parse(m.Groups["a"].Value, CultureInfo.InvariantCulture);
							double b = double.Parse(m.Groups["b"].Value, CultureInfo.InvariantCulture);
							double res = 0;
							switch (m.Groups["op"].Value)
							{
								case "+":
									res = a + b;
									break;
								case "-":
									res = a - b;
									break;
								case "*":
									res = a * b;
									break;
								case "/":
									res = a / b;
									break;
								case "^":
									res = Math.Pow(a, b);
									break;
								default:
									throw new Exception("invalid operator");
							}
							return ChangeType(res, destType);
						}
						else
							throw new Exception("unable to parse as binary expression");
					}
					catch
					{ 
						// complex parsing for formulars: ((100 / 4) - 3) + (20 / (3 + 5))
						return  ChangeType(new Maths.SimpleFormularParser(s).Calculate(), destType);
					}

					
				}
			}
			return base.ConvertFrom(context, culture, value);
		}
	}
}
