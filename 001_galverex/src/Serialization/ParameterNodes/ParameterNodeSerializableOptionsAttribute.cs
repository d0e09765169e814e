/*
 * Keeps the old options attribute name as a sealed subclass of ParameterNodeAttribute. The
 * Obsolete flag is set to error, so any use of it fails to compile. Both constructors only forward
 * their arguments to the base attribute.
 */
using System;

namespace galverex.Serialization.ParameterNodes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = true)]
    [Obsolete("Use ParameterNodeAttribute instead. This attribute is being removed in a future version.",true)]
    public sealed class ParameterNodeSerializableOptionsAttribute: ParameterNodeAttribute
    {
        public ParameterNodeSerializableOptionsAttribute(bool autoBaseClassSerialization = true, bool autoPropertySerialization = true, ParameterNode.Version version = ParameterNode.Version._210) : 
            base(autoBaseClassSerialization, autoPropertySerialization, version)
        {
        }

        public ParameterNodeSerializableOptionsAttribute(ParameterNode.Version version) : base(version)
        {
        }
    }
}
