/*
 * Exception raised when serializing a type fails; it keeps that type and the underlying cause.
 */
using System;

namespace galverex.Serialization.ParameterNodes
{
    public class ParameterNodeSerializationException : Exception
    {
        public Type Type { get; }
        
        public ParameterNodeSerializationException(Type type, string message, Exception ex) : base(message, ex)
        {
            Type = type;
        }
    }
}
