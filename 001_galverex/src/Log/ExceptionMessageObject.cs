/*
 * Wraps an exception with a leading message for logging. Two wrappers count as equal when their
 * messages match and their exceptions agree in type, message, stack trace, source and the whole
 * inner-exception chain. ToString puts the message on its own line above the exception text.
 */
using System;

namespace galverex.Log
{
    class ExceptionMessageObject
    {
        public ExceptionMessageObject(Exception exception,string startMessage)
        {
            this.Exception = exception;
            this.StartMessage = startMessage;
        }
        public Exception Exception { get; }
        public string StartMessage { get; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (obj.GetType() != this.GetType())
                return false;
            var o = obj as ExceptionMessageObject;
            if (this.StartMessage != o.StartMessage)
                return false;
            return IsExceptionContentEqual(this.Exception, o.Exception);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so only the StartMessage hash is scaled by
            // 367; a null part contributes 0.
            return (Exception?.GetHashCode()??0) ^ (StartMessage?.GetHashCode()??0) * 367;
        }

        public bool IsExceptionContentEqual(Exception exception, Exception otherException)
        {
            // Both arguments must be non-null, since their members are read directly.
            if (exception.GetType() != otherException.GetType())
                return false;
            if (exception.Message != otherException.Message)
                return false;
            if (exception.StackTrace != otherException.StackTrace)
                return false;
            if (exception.Source != otherException.Source)
                return false;

            // Recursion compares inner exceptions pair by pair, so the chains must also have the
            // same length.
            if (exception.InnerException != null)
            {
                if (otherException.InnerException == null)
                    return false;
                return IsExceptionContentEqual(exception.InnerException, otherException.InnerException);
            }
            else
            {
                if (otherException.InnerException != null)
                    return false;
            }
            return true;
        }
        public override string ToString()
        {
            return StartMessage + Environment.NewLine + Exception.ToString();
        }
    }
}
