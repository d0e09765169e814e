/*
 * Converts TimeSpan to and from text using TimeSpan.TryParse on the trimmed input, so "1:30" means
 * one hour thirty minutes and "2.03:00:00" means two days three hours. Writing uses the default
 * constant format, for example "01:30:00".
 */
using System;
using galverex.Serialization.ParameterNodes;

namespace galverex.TypeConverters
{
    /// <summary>
    /// A type converter to convert objects of type <see cref="TimeSpan" /> to string and back.
    /// </summary>
    public class TimeSpanTypeConverter : TypeConverter
    {
        public TimeSpanTypeConverter()
            : base(typeof(TimeSpan), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            // TryParse follows the current culture's format rules.
            if (!TimeSpan.TryParse(value.Trim(), out var obj))
                throw new ArgumentException("unable to parse TimeSpan from: " + value);

            return obj;
        }

        public override string ConvertToString(object obj)
        {
            if (!(obj is TimeSpan))
                throw new ArgumentException("TimeSpan expected");

            return obj.ToString();
        }
    }
}
