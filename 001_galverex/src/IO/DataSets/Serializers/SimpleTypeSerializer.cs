using System;
using System.IO;
using System.Text;
using galverex.Serialization.ParameterNodes;

namespace galverex.IO.DataSets.Serializers
{
    /// <summary>
    /// Stores any value that has a registered type converter as its UTF-8 text.
    /// </summary>
    public class SimpleTypeSerializer : Serializer
    {
        public override string Extension => "txt";

        public override bool CanSerialize(Type type)
        {
            return ParameterNode.GetTypeConverter(type) != null;
        }

        public override void Serialize(System.IO.Stream stream, object value)
        {
            var bytes = Encoding.UTF8.GetBytes(ParameterNode.ConvertToString(value));
            // No byte order mark is written. A null value gives a null string, and GetBytes then
            // throws.
            stream.Write(bytes, 0, bytes.Length);
        }

        public override T DeSerialize<T>(System.IO.Stream stream)
        {
            // leaveOpen is true so the caller keeps the stream. Encoding detection lets a byte
            // order mark override UTF-8.
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
                return ParameterNode.ConvertFromString<T>(reader.ReadToEnd());
        }
    }
}
