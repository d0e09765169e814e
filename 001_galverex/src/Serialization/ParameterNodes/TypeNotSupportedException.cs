/*
 * Reports that a type cannot be handled, and stores the type's name as a string rather than a
 * Type. Every public constructor passes the type's FullName or a given name through to the private
 * three-argument constructor. That constructor builds the default message "Type X not supported."
 * when no message is supplied. ToString is overridden to return only the message, so the output
 * leaves out the stack trace and any inner exception.
 */
using System;

namespace galverex.Serialization.ParameterNodes
{
    public class TypeNotSupportedException : Exception
    {
        public string Type { get; }

        #region Instance Initializer

        /// <summary>
        /// Passing a null message makes the private constructor use its default text.
        /// </summary>
        public TypeNotSupportedException(Type t) : this(t.FullName, null)
        {
        }

        public TypeNotSupportedException(Type t, Exception innerException) : this(t.FullName, null, innerException)
        {
        }

        public TypeNotSupportedException(Type t, String message) : this(t.FullName, message)
        {
        }

        public TypeNotSupportedException(Type t, String message, Exception innerException) : this(t.FullName, message, innerException)
        {
        }

        public TypeNotSupportedException(String type, String message) : this(type, message, null)
        {
        }

        /// <summary>
        /// This constructor has no modifier, so it is private. The ?? operator uses the default
        /// message only when message is null; an empty string is kept as given.
        /// </summary>
        TypeNotSupportedException(String type, String message, Exception innerException)
            : base(message ?? ("Type " + type + " not supported."), innerException)
        {
            Type = type;
        }
        #endregion
        
        #region Methods

        /// <summary>
        ///     Create a string representation of the TypeNotSupportedException instance.
        /// </summary>
        /// <returns>string representation the TypeNotSupportedException instance</returns>
        public override string ToString()
        {
            // Returns only Message. Callers that log this exception through ToString will not see
            // the inner exception or stack trace.
            return Message;
        }

        #endregion
    }
}
