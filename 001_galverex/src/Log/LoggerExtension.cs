/*
 * Extension methods on ILogger. Create builds a fresh logger of the same concrete type with a new
 * prefix and an optional suffix. The TraceLog family writes a debug line naming the calling
 * method, its caller and any generic types, arguments and message given. WriteTraceLog walks the
 * stack past the TraceLog frames and past async plumbing using GetMethod, then formats both
 * methods with GetSignatureLogString.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using galverex.ObjectExtensions;

namespace galverex.Log
{
    public static class LoggerExtension
    {
        public static ILogger Create(this ILogger logger, string prefix)
        {
            // Requires the logger's concrete type to have a public constructor taking the prefix;
            // the new instance copies nothing from the original but the prefix set below.
            var l = (ILogger)Activator.CreateInstance(logger.GetType(), prefix);
            l.Prefix = prefix;
            return l;
        }

        public static ILogger Create(this ILogger logger, string prefix, string suffix)
        {
            var l = logger.Create(prefix);
            l.Suffix = suffix;
            return l;
        }


        /// <summary>
        /// Because of Conditional, builds without DEBUG drop every call to these methods, together
        /// with the evaluation of its arguments.
        /// </summary>
        [Conditional("DEBUG")]
        public static void TraceLog<T>(this ILogger logger)
        {
            // The type argument only labels the printed signature; it is not read from the stack
            // frame.
            logger.WriteTraceLog(new[] { typeof(T) }, new object[0], null);
        }

        [Conditional("DEBUG")]
        public static void TraceLog(this ILogger logger)
        {
            logger.WriteTraceLog(null, new object[0], null);
        }

        [Conditional("DEBUG")]
        public static void TraceLog(this ILogger logger, params Object[] args)
        {
            logger.WriteTraceLog(null, args, null);
        }
        [Conditional("DEBUG")]
        public static void TraceLog<T>(this ILogger logger, params Object[] args)
        {
            logger.WriteTraceLog(new[] { typeof(T) }, args, null);
        }

        [Conditional("DEBUG")]
        public static void TraceLog(this ILogger logger, string message, params Object[] args)
        {
            logger.WriteTraceLog(null, args, message);
        }

        [Conditional("DEBUG")]
        public static void TraceLog<T>(this ILogger logger, string message, params Object[] args)
        {
            logger.WriteTraceLog(new[] { typeof(T) }, args, message);
        }


        private static void WriteTraceLog(this ILogger logger, Type[] genericArguments, Object[] args, string message)
        {
            try
            {
                // Skipping two frames drops WriteTraceLog and the public TraceLog overload, so the
                // first frame searched is the method that called TraceLog.
                var stackTrace = new StackTrace(2, false);
                int skip = 0;
                MethodBase method = stackTrace.GetMethod(ref skip);
                // The first call advanced skip past the traced method, so this search resumes at
                // the next frame and finds the caller.
                MethodBase caller = stackTrace.GetMethod(ref skip);

                string methodSignature = method.GetSignatureLogString(genericArguments, args, false);
                string callerSignature = caller.GetSignatureLogString(null, null, true);
                // Example: Load<Int32> called from Reader.Run gives "Reader.Run() ->
                // Load<Int32>(…)"; "  :  " and the message are appended only when a message is
                // given.
                logger.Debug(callerSignature + " -> " + methodSignature + ((string.IsNullOrEmpty(message) == false) ? "  :  " : null) + message);
            }
            catch (Exception ex)
            {
                // Any failure while reading the stack or formatting is logged as a warning instead
                // of reaching the traced code.
                logger.Warning(ex, "Falled to generate trace message: " + ex.Message + ".", LogItemCategory.PROGRAMMER);
            }

        }

        private static string GetSignatureLogString(this MethodBase method, Type[] genericArguments = null, Object[] args = null, bool includeDeclaringType = false)
        {
            // Property accessors render as "Name { get; }" or "Name { set; }" with no type or
            // argument lists. A null method, returned at the end of the stack, renders as
            // "<anonymous>". Other methods get an optional <T1, T2> list and their arguments in
            // parentheses, which stay empty when args is null.
            string methodName = method == null
                              ? "<anonymous>"
                              : method.Name.StartsWith("get_")
                              ? method.Name.Substring(4) + " { get; }"
                              : method.Name.StartsWith("set_")
                              ? method.Name.Substring(4) + " { set; }"
                              : method.Name +
                              ((genericArguments == null)
                                ? null
                                : "<" + String.Join(", ", genericArguments.Select(x => x.Name)) + ">")
                              + "(" +
                              ((args == null)
                                ? null
                                : String.Join(", ", args.Select(x => x.GetObjectDebugString(2))))
                              + ")";

            if (includeDeclaringType == true)
            {
                if (method?.DeclaringType != null)
                {
                    methodName = method.DeclaringType.Name + "." + methodName;
                }
            }
            
            return methodName;
        }

        private static MethodBase GetMethod(this StackTrace stacktrace, ref int skip)
        {
            MethodBase method;
            Type declaringType;
            do
            {
                // GetFrame returns null past the last frame; that null ends the loop and is
                // returned.
                method = stacktrace.GetFrame(skip++)?.GetMethod();
                declaringType = method?.DeclaringType;

            }
            // Frames declared by async method builders or by state machine types are passed over,
            // so the search reaches the methods that made the calls.
            while (declaringType != null && (typeof(AsyncTaskMethodBuilder) == method.DeclaringType
                                              || typeof(AsyncVoidMethodBuilder) == method.DeclaringType
                                              || typeof(System.Runtime.CompilerServices.IAsyncStateMachine).IsAssignableFrom(method.DeclaringType)
                                              || (method.DeclaringType.IsGenericType && typeof(AsyncTaskMethodBuilder<>) == method.DeclaringType.GetGenericTypeDefinition()))
            );

            return method;
        }
    }
}
