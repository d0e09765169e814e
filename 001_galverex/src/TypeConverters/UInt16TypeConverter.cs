/*
 * Parses ushort text as decimal, or as hexadecimal after a lowercase "0x" prefix, so "0xFFFF"
 * gives 65535 and "0x10000" throws OverflowException. Surrounding whitespace is trimmed before
 * either form, and output is plain decimal.
 */
using System;

namespace galverex.TypeConverters
{
    public class UInt16TypeConverter : TypeConverter
    {
        public UInt16TypeConverter()
            : base(typeof(ushort), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            value = value.Trim();

            // Check if it's an hex value.
            if (value.StartsWith("0x"))
            {
                return Convert.ToUInt16(value.Substring(2), 16);
            }

            return ushort.Parse(value.Trim());
        }

        public override string ConvertToString(object obj)
        {
            if (!(obj is ushort))
                throw new ArgumentException("uint16 (ushort) expected");

            return obj.ToString();
        }
    }
}
