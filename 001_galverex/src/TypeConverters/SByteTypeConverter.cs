/*
 * Parses sbyte text as decimal, or as hexadecimal after a lowercase "0x" prefix. Hex is read as
 * two's complement, so "0xFF" gives -1, and writing produces decimal, so it comes back as "-1".
 */
using System;

namespace galverex.TypeConverters
{
    public class SByteTypeConverter : TypeConverter
    {
        public SByteTypeConverter()
            : base(typeof(sbyte), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            value = value.Trim();

            // Check if it's an hex value.
            if (value.StartsWith("0x"))
            {
                return Convert.ToSByte(value.Substring(2), 16);
            }

            return sbyte.Parse(value);
        }

        public override string ConvertToString(object obj)
        {
            if (!(obj is sbyte))
                throw new ArgumentException("sbyte expected");

            return obj.ToString();
        }
    }
}
