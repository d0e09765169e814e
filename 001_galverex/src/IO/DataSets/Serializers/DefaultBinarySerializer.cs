using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace galverex.IO.DataSets.Serializers
{
    /// <summary>
    /// Stores [Serializable] values with the BinaryFormatter.
    /// </summary>
    public class DefaultBinarySerializer : Serializer
    {
        public override string Extension => "bin";

        public override bool CanSerialize(Type type)
        {
            // IsSerializable checks only the outer type's [Serializable] mark, not the types of
            // the objects it references.
            return type.IsSerializable;
        }

        public override void Serialize(System.IO.Stream stream, object value)
        {
            new BinaryFormatter().Serialize(stream, value);
        }

        public override T DeSerialize<T>(System.IO.Stream stream)
        {
            return (T)new BinaryFormatter().Deserialize(stream);
        }
    }
}
