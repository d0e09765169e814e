/*
 * Declares an exception that only forwards its message and optional cause to Exception.
 */
using System;

namespace Quanorix.API.Exceptions
{
    public class DatabaseException : Exception
    {
        /// <summary>
        /// The wrapped exception stays reachable through InnerException.
        /// </summary>
        public DatabaseException(string msg, Exception innerException)
            : base(msg, innerException)
        {

        }

        public DatabaseException(string msg)
           : base(msg)
        {

        }
    }
}
