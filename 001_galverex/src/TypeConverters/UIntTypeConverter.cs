/*
 * Parses uint text as decimal or, after a lowercase "0x" prefix, as hexadecimal, so "0xFFFFFFFF"
 * gives 4294967295. Values outside uint range throw OverflowException, including decimal input
 * with a minus sign, and writing produces decimal.
 */
using System;

namespace galverex.TypeConverters
{
    public class UIntTypeConverter : TypeConverter
    {
        public UIntTypeConverter()
            : base(typeof(uint), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            value = value.Trim();

            // Check if it's an hex value.
            if (value.StartsWith("0x"))
            {
                return Convert.ToUInt32(value.Substring(2), 16);
            }

            return uint.Parse(value.Trim());
        }

        public override string ConvertToString(object obj)
        {
            if (!(obj is uint))
                throw new ArgumentException("uint expected");

            return obj.ToString();
        }
    }
}
