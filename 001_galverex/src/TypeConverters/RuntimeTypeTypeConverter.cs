/*
 * Serializes Type objects by their full name and reads them back through ParameterNode.GetType.
 * The linked type is the runtime class of Type instances rather than Type itself, so the
 * exact-type check in the base ConvertToXml accepts ordinary Type objects.
 */
using System;
using System.ComponentModel;
using galverex.Serialization.ParameterNodes;

namespace galverex.TypeConverters
{
    public class RuntimeTypeTypeConverter : TypeConverter
    {
        public RuntimeTypeTypeConverter() : base(typeof (Type).GetType(), NamingConvention.UserDefined)
        {
        }

        public override string TypeName => "Type";

        public override object ConvertFromString(string value)
        {
            return ParameterNode.GetType(value, true);
        }

        public override string ConvertToString(object obj)
        {
            var t = obj as Type;
            if (t == null)
                throw new ArgumentException("System.Type expected");

            return t.FullName;
        }
    }
}
