/*
 * Holds one log entry and renders it as a single text line. The entry carries the message object,
 * prefix, suffix, tag, level, timestamp and the id of the thread that built it. Consecutive equal
 * entries can be folded into the first one. TryMergeLogItem checks content with IsContentEqual
 * and, on a match, counts the repeat and records how far the latest copy lies from the first;
 * ToString prints both.
 */
using System;
using System.Linq;
using System.Threading;
using System.Text;

namespace galverex.Log
{
    public class LogItem
    {
        public LogItem(object msg, string prefix, string suffix, LogLevel loglevel, DateTime timestamp, string tag)
        {
            this.Msg = msg;
            this.Prefix = prefix;
            this.Suffix = suffix;
            this.TimeStamp = timestamp;
            this.Tag = tag;
            this.LogLevel = loglevel;
            // Captured at construction, so it names the thread that created the entry, not the one
            // that later writes it.
            this.ThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Compares only message, prefix, suffix, tag and level; timestamps, thread ids and repeat
        /// counters are ignored. Msg uses Equals, so strings match by value and other objects by
        /// their type's Equals.
        /// </summary>
        public static bool IsContentEqual(LogItem li1, LogItem li2)
        {
            if (li1 == null || li2 == null)
            {
                return false;
            }
            if (li1 == li2)
            {
                return true;
            }

            bool b = ((li1.Msg.Equals(li2.Msg))
                     && li1.Prefix == li2.Prefix
                     && li1.Suffix == li2.Suffix
                     && li1.Tag == li2.Tag
                     && li1.LogLevel == li2.LogLevel);

            return b;
        }
        

        public LogLevel LogLevel { get; }
        public int ThreadId { get; }

        public string Level
        {
            get 
            {
                switch (this.LogLevel)
                {
                    case LogLevel._1_Debug: 
                        return "D";
                    case LogLevel._2_Info: 
                        return "I";
                    case LogLevel._3_Measurement: 
                        return "M";
                    case LogLevel._4_Warning: 
                        return "W";
                    case LogLevel._5_Error: 
                        return "E";
                    // Reached for any value outside the five levels above, so both ToString and
                    // the console writer throw on such an item.
                    default: throw new Exception("Invalid loglevel " + this.LogLevel.ToString());
                }
            }
        }

        public object Msg { get; }
        public string Prefix { get; }
        /// <summary>
        /// The constructor body overwrites this initializer with its argument, so Suffix can still
        /// be null, which ToString checks.
        /// </summary>
        public string Suffix { get; } = String.Empty;
        public string Tag { get; }
        public DateTime TimeStamp { get; }
        public int RepeatedMessage { get; private set; } = 0;
        public TimeSpan RepeatedTimeSpan { get; private set; } = TimeSpan.Zero;


        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(this.TimeStamp.ToString() + " ");
            builder.Append("|" + Level + "| ");
            builder.Append(this.Prefix);
            if (this.Suffix != null && this.Suffix != string.Empty)
            {
                builder.Append(" (" + this.Suffix + ")");
            }

            builder.Append(": ");
            if (this.Msg != null)
            {
                builder.Append(this.Msg.ToString());
            }

            if (!String.IsNullOrEmpty(Tag))
            {
                builder.Append(" [" + this.Tag + "]");
            }

            if (RepeatedMessage > 0)
            {
                // Example: an entry at 10:00:00 merged with copies at 10:00:01 and 10:00:03 has
                // RepeatedMessage 2 and a 3 s span, appended as "(2,00:00:03)".
                builder.AppendFormat("({0},{1})", RepeatedMessage, RepeatedTimeSpan);
            }


            return builder.ToString();
        }

        public bool TryMergeLogItem(LogItem li)
        {   
            if (this == li)
            {
                return true;
            }

            if (IsContentEqual(this, li))
            {
                RepeatedMessage++;
                // Measured from this first entry rather than from the previous copy, so the span
                // grows with every merge.
                RepeatedTimeSpan = (li.TimeStamp - TimeStamp);
                return true;
            }

            return false;
        }
    }
}
