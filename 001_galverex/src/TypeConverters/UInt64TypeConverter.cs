/*
 * Parses ulong text as decimal or, after a lowercase "0x", as hexadecimal. So "0x10" gives 16,
 * while "0X10" reaches ulong.Parse and throws FormatException. Writing returns the decimal form,
 * so hex input is written back in decimal.
 */
using System;

namespace galverex.TypeConverters
{
    public class UInt64TypeConverter : TypeConverter
    {
        public UInt64TypeConverter()
            : base(typeof(ulong), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            value = value.Trim();

            // Check if it's an hex value.
            if (value.StartsWith("0x"))
            {
                return Convert.ToUInt64(value.Substring(2), 16);
            }

            return ulong.Parse(value);
        }

        public override string ConvertToString(object obj)
        {
            if (!(obj is ulong))
                throw new ArgumentException("uint64 (long) expected");

            return obj.ToString();
        }
    }
}
