/*
 * Log writer that prints each item as one colored console line. The line holds the short time, a
 * level column chosen by the item's tag, prefix and suffix, then the message, with repeats shown
 * as a count and a span. A console color name as tag sets the color, a LogItemCategory name labels
 * the level column, and any other tag is appended in brackets. Nothing is printed when Windows
 * reports no console window. A static lock keeps the color changes and output of concurrent items
 * from interleaving.
 */
using System;
using System.Linq;
using System.Text;

using System.ComponentModel;
using System.Runtime.InteropServices;

namespace galverex.Log.Writer
{
    public sealed class ConsoleLogItemWriter : LogItemWriter
    {
        private static readonly object _mutex = new object();

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// Off Windows there is no kernel32, and the console is taken as present.
        /// </summary>
        private static bool HasConsole => Environment.OSVersion.Platform != PlatformID.Win32NT || GetConsoleWindow() != IntPtr.Zero;


        private static readonly TypeConverter _consoleColorTypeConverter = TypeDescriptor.GetConverter(typeof(ConsoleColor));
        private static readonly TypeConverter _logItemCatTypeConverter = TypeDescriptor.GetConverter(typeof(LogItemCategory));

        /// <summary>
        /// Always false, so this writer never prints stack traces.
        /// </summary>
        bool IsLogStackTrace => false;


        public override void Write(LogItem log)
        {
            if (!HasConsole)
            {
                return;
            }

            var preBuilder = new StringBuilder();

            preBuilder.Append((log.TimeStamp.ToShortTimeString() + " "));

            TagType tagType = TagType.OTHER;
            if (IsColorTag(log.Tag))
            {
                tagType = TagType.COLOR;
                // A color tag is shown as programmer output, and IsColorTag has already set the
                // console color before the lock below is taken.
                preBuilder.Append("|" + log.Level + " Prog| ");
            }
            else if (IsLogItemCategoryTag(log.Tag))
            {
                tagType = TagType.LOG_ITEM_CATEGORY;

                // A tag that passes the category check but equals none of these three names adds
                // no level column.
                if (log.Tag == LogItemCategory.PROGRAMMER.ToString())
                {
                    preBuilder.Append("|" + log.Level + " Prog| ");
                }
                else if (log.Tag == LogItemCategory.USER.ToString())
                {
                    preBuilder.Append("|" + log.Level + " User| ");
                }
                else if (log.Tag == LogItemCategory.USER_GUI.ToString())
                {
                    preBuilder.Append("|" + log.Level + " UGUI| ");
                }
            }
            else
            {
                tagType = TagType.OTHER;
                preBuilder.Append("|  " + log.Level + "   | ");
            }


            preBuilder.Append(log.Prefix);
            if (log.Suffix != null && log.Suffix != string.Empty)
            {
                preBuilder.Append(" (" + log.Suffix + ")");
            }

            preBuilder.Append(": ");

            string msg;

            if (log.RepeatedMessage > 0)
            {
                // RepeatedMessage counts only the merged copies, so the first one is added back:
                // two merges over 3 s print "[3x in 3.0 seconds]", then the message on the next
                // line.
                msg = String.Format("[{0}x in {1:0.0} seconds]\n{2}", log.RepeatedMessage + 1, log.RepeatedTimeSpan.TotalSeconds, Utilities.GetMessageObjectString(log.Msg, IsLogStackTrace));
            }
            else
            {
                msg = Utilities.GetMessageObjectString(log.Msg, IsLogStackTrace);
            }


            lock (_mutex)
            {
                if(log.LogLevel == LogLevel._4_Warning)
                {
                    Console.ForegroundColor = ConsoleColor.DarkYellow;
                }
                else if(log.LogLevel == LogLevel._5_Error)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                }
                else if(log.LogLevel == LogLevel._1_Debug)
                {
                    Console.ForegroundColor = ConsoleColor.White;
                }
                else if((log.LogLevel == LogLevel._3_Measurement) && (TagType.COLOR != tagType))
                {
                    Console.ForegroundColor = ConsoleColor.Green;
                }

                var tempStr = new StringBuilder(preBuilder.Length);

                // Builds a run of spaces as wide as the prefix, so continuation lines of a
                // multi-line message start under its first line.
                for (int i = 0; i < preBuilder.Length; i++)
                {
                    tempStr.Append(" ");
                }

                msg = msg.Replace("\n", "\n" + tempStr);

                var finalStr = GetFinalString(msg, tagType, log.Tag);

                if (finalStr != null)
                {
                    Console.Write(preBuilder);
                    Console.WriteLine(finalStr);
                }
                // Restores the colors so that later console output does not inherit them.
                Console.ResetColor();
            }

        }

        public enum TagType { COLOR, LOG_ITEM_CATEGORY, OTHER}

        private string GetFinalString(string messageStr, TagType tagType = TagType.OTHER, object logTag = null)
        {
            switch (tagType)
            {
                case TagType.OTHER:
                    // Untagged items also land here and end with " []".
                    return messageStr + " [" + logTag?.ToString() + "]";
                default:
                    return messageStr;
            }

        }

        private bool IsColorTag(string logTag)
        {
            if (!String.IsNullOrEmpty(logTag) && _consoleColorTypeConverter.IsValid(logTag))
            {
                // Sets the console color as a side effect of the check.
                Console.ForegroundColor = (ConsoleColor)_consoleColorTypeConverter.ConvertFromString(logTag);
                return true;
            }

            return false;
        }

        private bool IsLogItemCategoryTag(string logTag)
        {
            return logTag != null && _logItemCatTypeConverter.IsValid(logTag);
        }

        public override void Open()
        {
        }

        public override void Close()
        {
        }

        /// <summary>
        /// Reflects console presence at call time, so LoggerCore skips this writer whenever
        /// HasConsole is false.
        /// </summary>
        public override bool IsReady => HasConsole;

    }
}
