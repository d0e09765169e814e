/*
 * Converts between strings and CsvString<T> values, reading by wrapping the text in a new
 * CsvString<T> and writing through the value's own ToString.
 */
using System;
using galverex.StringManipulations.Separators;
using galverex.TypeConverters;

namespace galverex.StringManipulations
{
    public class CsvStringTypeConverter<T> : TypeConverter
        where T: Separator, new()
    {
        public CsvStringTypeConverter()
            : base(typeof(CsvString<T>), NamingConvention.PrettyName)
        {
        }

        public override object ConvertFromString(string value)
        {
            return new CsvString<T>(value);
        }

        public override string ConvertToString(object obj)
        {
            if (obj is CsvString<T>)
                return obj.ToString();
            // Any other object, null included, fails the type check and is rejected.
            throw new ArgumentException(LinkedType + " expected");
        }
    }
}
