using System;
using System.Collections.Generic;

namespace galverex.Exceptions
{
    /// <summary>
    /// Gathers several exceptions, in the order they were added, into one that can be thrown.
    /// </summary>
    public class MultipleException : Exception
    {
        private readonly List<Exception> _exceptions = new List<Exception>();

        public MultipleException()
        {
        }

        public MultipleException(string message, IEnumerable<Exception> exceptions)
            : base(message)
        {
            _exceptions.AddRange(exceptions);
        }

        public void AddException(Exception exception)
        {
            _exceptions.Add(exception);
        }

        public int Count => _exceptions.Count;

        /// <summary>
        /// All gathered exceptions, oldest first.
        /// </summary>
        public new IList<Exception> InnerException => _exceptions;

        public override string Message => base.Message + Environment.NewLine + string.Join(Environment.NewLine, _exceptions.ConvertAll(e => e.Message));
    }
}
