using System;

namespace galverex.Exceptions
{
    public static class AggregateExceptionExtensions
    {
        /// <summary>
        /// The single inner exception if there is only one (after flattening), else the flattened
        /// AggregateException.
        /// </summary>
        public static Exception Extract(this AggregateException exception)
        {
            var flat = exception.Flatten();
            return flat.InnerExceptions.Count == 1 ? flat.InnerExceptions[0] : flat;
        }
    }
}
