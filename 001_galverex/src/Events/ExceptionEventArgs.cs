using System;

namespace galverex.Events
{
    /// <summary>
    /// Carries an exception to an error handler.
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
