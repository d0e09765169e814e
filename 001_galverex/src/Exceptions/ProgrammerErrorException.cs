/*
 * Exception type whose three constructors each pass their arguments straight to System.Exception,
 * adding no state of its own.
 */
using System;
namespace galverex.Exceptions
{
    public class ProgrammerErrorException : Exception
    {
        public ProgrammerErrorException()
        {
        }

        public ProgrammerErrorException(string message)
            : base(message)
        {
        }

        public ProgrammerErrorException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
}
