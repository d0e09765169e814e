/*
 * Passes strings through unchanged in both directions; writing anything other than a string, null
 * included, throws ArgumentException.
 */
using System;

namespace galverex.TypeConverters
{
    public class StringTypeConverter : TypeConverter
    {
        public StringTypeConverter()
            : base(typeof(string), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            return value;
        }

        public override string ConvertToString(object obj)
        {
            if (!(obj is string str))
                throw new ArgumentException("string expected");

            return str;
        }
    }
}
