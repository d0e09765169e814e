using System;
using galverex.Serialization.ParameterNodes;

namespace galverex.TypeConverters
{
    /// <summary>
    /// A type converter to convert objects of type <see cref="StringWithDefault" /> to string and back.
    /// </summary>
    public class StringWithDefaultTypeConverter : TypeConverter
    {
        public StringWithDefaultTypeConverter()
            : base(typeof(StringWithDefault), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            // The default is not part of the string form, so every read value has a null default.
            return new StringWithDefault(value, null);
        }

        public override string ConvertToString(object obj)
        {
            if (!(obj is StringWithDefault str))
                throw new ArgumentException("StringWithDefault expected");

            // Only Value is written; the default is lost on a round trip.
            return str.Value;
        }
    }
}
