/*
 * Exception raised when deserializing into a type fails; it keeps that type and the underlying
 * cause.
 */
using System;

namespace galverex.Serialization.ParameterNodes
{
    public class ParameterNodeDeserializationException : Exception
    {
        public Type Type { get; }
        
        public ParameterNodeDeserializationException(Type type, string message, Exception ex) : base(message, ex)
        {
            Type = type;
        }
    }
}
