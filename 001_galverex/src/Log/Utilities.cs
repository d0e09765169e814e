/*
 * Turns a log message object into text. An ExceptionMessageObject expands into its start message
 * followed by the exception and each inner exception, every nested level indented by one more tab.
 */
using System;
using System.Text;

namespace galverex.Log
{
    static class Utilities
    {
        internal static void AddExceptionMessages(Exception ex, StringBuilder sb, string spacer, bool isLogStackTrace, bool isInnerException = true)
        {
            if (isInnerException)
            {
                sb.AppendLine(spacer + "Inner exception: " + ex.Message);
            }
            else
            {
                sb.AppendLine(spacer + "Exception: " + ex.Message);
            }

            if (isLogStackTrace && (ex.StackTrace != null))
            {
                // Newlines inside the stack trace get the spacer as well, so every trace line
                // lines up under its exception's header.
                sb.AppendLine(spacer + ex.StackTrace.Replace("\n", "\n" + spacer));
            }

            if (ex.InnerException != null)
            {
                AddExceptionMessages(ex.InnerException, sb, spacer + "\t", isLogStackTrace);
            }
        }



        internal static string GetMessageObjectString(object msgObject, bool isLogStackTrace)
        {
            string msg;
            var exmsg = msgObject as ExceptionMessageObject;

            if (exmsg != null)
            {
                var sb = new StringBuilder();

                if (exmsg.StartMessage != String.Empty)
                {
                    sb.AppendLine(exmsg.StartMessage);
                }

                // The outermost exception is labelled "Exception:"; the recursive calls use the
                // default and label nested ones "Inner exception:".
                AddExceptionMessages(exmsg.Exception, sb, String.Empty, isLogStackTrace, false);
                msg = sb.ToString();
            }
            else
            {
                // Any other message object is rendered by its own ToString.
                msg = msgObject.ToString();
            }

            return msg;
        }
    }
}
