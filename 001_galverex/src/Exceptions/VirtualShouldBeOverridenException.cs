/*
 * Exception raised when a derived class does not override a virtual member. It adds no state, and
 * only one constructor builds its own message; the rest forward their arguments to
 * System.Exception unchanged.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;


namespace galverex.Exceptions
{
    public class VirtualShouldBeOverridenException : Exception
    {
        public VirtualShouldBeOverridenException()
        {
        }
        /// <summary>
        /// Composes the message from the two names. For example, ("Base", "Run") gives a text
        /// beginning "Classes deriving from Base must override the Run function/property".
        /// </summary>
        public VirtualShouldBeOverridenException(string baseClassName, string functionToOverride)
            : base("Classes deriving from " + baseClassName + " must override the " + functionToOverride + " function/property, without calling the base class function/property. Sorry, abstract and UserControls/Forms are not well supported by Visual Studio designer...")
        {
        }
        public VirtualShouldBeOverridenException(string message)
            : base(message)
        {
        }
        public VirtualShouldBeOverridenException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        /// <summary>
        /// Standard serialization constructor, which restores the exception's data from
        /// SerializationInfo through the base class.
        /// </summary>
        public VirtualShouldBeOverridenException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
