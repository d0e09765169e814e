using System;
using galverex.Serialization.ParameterNodes;

namespace galverex.IO.DataSets.Serializers
{
    /// <summary>
    /// Stores parameter node objects as their XML.
    /// </summary>
    public class ParameterNodeSerializableSerializer : Serializer
    {
        public override string Extension => "xml";

        public override bool CanSerialize(Type type)
        {
            // Matches any type implementing the marker interface, whether or not it carries
            // [ParameterNode].
            return typeof(IParameterNode).IsAssignableFrom(type);
        }

        public override void Serialize(System.IO.Stream stream, object value)
        {
            ((IParameterNode)value).ToStream(stream);
        }

        public override T DeSerialize<T>(System.IO.Stream stream)
        {
            // Only the first node of the read document is built into T.
            return ParameterNode.FromStream(stream)[0].GetValue<T>();
        }
    }
}
