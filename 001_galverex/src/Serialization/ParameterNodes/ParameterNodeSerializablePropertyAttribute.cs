/*
 * Keeps the old property attribute name as a sealed subclass of ParameterNodePropertyAttribute. It
 * is marked Obsolete as an error, so using it does not compile. Its three constructors forward
 * unchanged to the base constructors.
 */
using System;

namespace galverex.Serialization.ParameterNodes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    [Obsolete("Use ParameterNodePropertyAttribute instead. This attribute is being removed in a future version.",true)]
    public sealed class ParameterNodeSerializablePropertyAttribute: ParameterNodePropertyAttribute
    {
        public ParameterNodeSerializablePropertyAttribute()
        {
        }

        public ParameterNodeSerializablePropertyAttribute(string serializableName) : base(serializableName)
        {
        }

        public ParameterNodeSerializablePropertyAttribute(object serializableName) : base(serializableName)
        {
        }
    }
}
