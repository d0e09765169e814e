/*
 * Builds log items for one caller and hands them to the shared LoggerCore.Instance, which the
 * static members also expose for writers, the aggregation timeout, and opening or closing. Each
 * instance stamps its Prefix and Suffix on every item it creates and drops messages whose level
 * lies below IndividualLogLevel. The constructor takes that level from the core's per-assembly
 * table when the creating assembly has an entry. The item's tag slot gets a LogItemCategory name,
 * a free tag or a ConsoleColor name. Tic and Toc time code sections with named stopwatches, and
 * bookmarks are created through the core with a chosen filter level.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace galverex.Log
{
    public class Logger : MarshalByRefObject, IDisposable, ILogger
    {
        /// <summary>
        /// Stopwatches keyed by id, created on the first Tic; the empty string is the default id.
        /// </summary>
        Dictionary<string, Stopwatch> _stopwatch;
        public void Tic(string id = "")
        {
            if (_stopwatch == null)
                _stopwatch = new Dictionary<string, Stopwatch>();
            lock (_stopwatch)
            {
                // The first Tic for an id creates and starts its stopwatch; a later Tic restarts
                // the same one from zero.
                if (!_stopwatch.TryGetValue(id, out var stw))
                {
                    stw = new Stopwatch();
                    _stopwatch.Add(id, stw);
                    stw.Start();
                    return;
                }
                stw.Restart();
            }
        }
        /// <summary>
        /// stops the stopwatch and logs the elapsed time
        /// </summary>
        /// <param name="id"></param>
        /// <returns>the elapsed time</returns>
        public TimeSpan Toc(LogLevel loglevel, string id = "")
        {
            // A Tic with the same id must come first, otherwise this lookup throws.
            var stw = _stopwatch[id];
            stw.Stop();
            // _0_All is no level of a message (LogItem.Level throws), so it is logged as debug.
            if (loglevel == LogLevel._0_All) loglevel = LogLevel._1_Debug;
            // The stopwatch is stopped before the level test, so the elapsed time is returned even
            // when nothing is logged.
            if (IndividualLogLevel <= loglevel)
            {
                if (id == string.Empty)
                {
                    LogItem item1 = new LogItem($"Elapsed time: {stw.Elapsed}", Prefix, Suffix, loglevel, DateTime.Now, LogItemCategory.PROGRAMMER.ToString());
                    LoggerCore.Instance.Push(item1);
                }
                else
                {
                    // Example: Tic("load") followed by Toc(LogLevel._2_Info, "load") after 1.5 s
                    // logs "Elapsed time (load): 00:00:01.5000000".
                    LogItem item2 = new LogItem($"Elapsed time ({id}): {stw.Elapsed}", Prefix, Suffix, loglevel, DateTime.Now, LogItemCategory.PROGRAMMER.ToString());
                    LoggerCore.Instance.Push(item2);
                }
            }
            // Elapsed no longer changes after Stop, so the returned value equals the one in the
            // message.
            return stw.Elapsed;
        }
        /// <summary>
        /// Shared by all instances, since it returns the core's list itself.
        /// </summary>
        public static List<Writer.LogItemWriter> LogItemWriters
        {
            get
            {
                return LoggerCore.Instance.LogItemWriter;
            }
        }

        /// <summary>
        /// Reads and writes the core's value directly, so a change applies to all loggers.
        /// </summary>
        public static int AggregationTimeout
        {
            get
            {
                return LoggerCore.Instance.LogMessageAggregationTimeout;
            }

            set
            {
                LoggerCore.Instance.LogMessageAggregationTimeout = value;
            }
        }

        /// <summary>
        /// Open and Close act on the shared core, not on any one instance.
        /// </summary>
        public static void Open()
        {
            LoggerCore.Instance.Open();
        }
        public static void Close()
        {
            LoggerCore.Instance.Close();
        }

        /// <summary>
        /// Suffix and Prefix are copied into every item this instance creates; Suffix stays null
        /// unless set.
        /// </summary>
        public string Suffix { get; set; }

        public string Prefix { get; set; }

        /// <summary>
        /// Keeps the enum's default value unless the creating assembly has an entry in the core's
        /// table; callers may overwrite it later.
        /// </summary>
        public LogLevel IndividualLogLevel { get; set; }


        /// <summary>
        /// Try to assign an individual logger level to the logger. Can be overruled.
        /// </summary>
        /// <param name="callingAssembly"></param>
        private void AssignAssemblyLogLevel(Assembly callingAssembly)
        {
            // Without a table entry the level is left unchanged.
            if (LoggerCore.Instance.AssemblyLogLevels.TryGetValue(callingAssembly, out LogLevel level))
            {
                this.IndividualLogLevel = level;
            }
        }

        public Logger(string prefix)
        {
            this.Prefix = prefix;
            // GetCallingAssembly yields the assembly of the code that called this constructor, so
            // loggers created by different assemblies can get different levels.
            AssignAssemblyLogLevel(Assembly.GetCallingAssembly());
        }

        public void Debug(object msg)
        {
            // Each level method logs only when IndividualLogLevel is at or below its own level.
            // For example, with IndividualLogLevel set to _4_Warning, Debug, Info and Measurement
            // calls are dropped while Warning and Error go through.
            if (IndividualLogLevel <= LogLevel._1_Debug)
            {
                LogItem item = new LogItem(msg, Prefix, Suffix, LogLevel._1_Debug, DateTime.Now, LogItemCategory.PROGRAMMER.ToString());
                LoggerCore.Instance.Push(item);
            }
        }

        /// <summary>
        /// The category's enum name is stored as the item's tag string, the same slot the tag
        /// overloads fill directly.
        /// </summary>
        public void Info(object msg, LogItemCategory category = LogItemCategory.PROGRAMMER)
        {
            if (IndividualLogLevel <= LogLevel._2_Info)
            {
                LogItem item = new LogItem(msg, Prefix, Suffix, LogLevel._2_Info, DateTime.Now, category.ToString());
                LoggerCore.Instance.Push(item);
            }
        }

        public void Measurement(object msg, LogItemCategory category = LogItemCategory.PROGRAMMER)
        {
            if (IndividualLogLevel <= LogLevel._3_Measurement)
            {
                LogItem item = new LogItem(msg, Prefix, Suffix, LogLevel._3_Measurement, DateTime.Now, category.ToString());
                LoggerCore.Instance.Push(item);
            }
        }

        public void Warning(object msg, LogItemCategory category = LogItemCategory.PROGRAMMER)
        {
            if (IndividualLogLevel <= LogLevel._4_Warning)
            {
                LogItem item = new LogItem(msg, Prefix, Suffix, LogLevel._4_Warning, DateTime.Now, category.ToString());
                LoggerCore.Instance.Push(item);
            }
        }

        public void Error(object msg, LogItemCategory category = LogItemCategory.PROGRAMMER)
        {
            if (IndividualLogLevel <= LogLevel._5_Error)
            {
                LogItem item = new LogItem(msg, Prefix, Suffix, LogLevel._5_Error, DateTime.Now, category.ToString());
                LoggerCore.Instance.Push(item);
            }
        }


        public void Debug(object msg, string tag)
        {
            if (IndividualLogLevel <= LogLevel._1_Debug)
            {
                LogItem item = new LogItem(msg, Prefix, Suffix, LogLevel._1_Debug, DateTime.Now, tag);
                LoggerCore.Instance.Push(item);
            }
        }

        public void Info(object msg, string tag)
        {
            if (IndividualLogLevel <= LogLevel._2_Info)
            {
                LogItem item = new LogItem(msg, Prefix, Suffix, LogLevel._2_Info, DateTime.Now, tag);
                LoggerCore.Instance.Push(item);
            }
        }

        public void Measurement(object msg, string tag)
        {
            if (IndividualLogLevel <= LogLevel._3_Measurement)
            {
                LogItem item = new LogItem(msg, Prefix, Suffix, LogLevel._3_Measurement, DateTime.Now, tag);
                LoggerCore.Instance.Push(item);
            }
        }

        public void Warning(object msg, string tag)
        {
            if (IndividualLogLevel <= LogLevel._4_Warning)
            {
                LogItem item = new LogItem(msg, Prefix, Suffix, LogLevel._4_Warning, DateTime.Now, tag);
                LoggerCore.Instance.Push(item);
            }
        }

        public void Error(object msg, string tag)
        {
            if (IndividualLogLevel <= LogLevel._5_Error)
            {
                LogItem item = new LogItem(msg, Prefix, Suffix, LogLevel._5_Error, DateTime.Now, tag);
                LoggerCore.Instance.Push(item);
            }
        }

        /// <summary>
        /// The exception goes in as an ExceptionMessageObject with an empty start message, so its
        /// text begins with a line break before the exception.
        /// </summary>
        public void Warning(Exception ex, LogItemCategory category = LogItemCategory.PROGRAMMER)
        {
            if (IndividualLogLevel <= LogLevel._4_Warning)
            {
                LogItem item = new LogItem(new ExceptionMessageObject(ex, string.Empty), Prefix, Suffix, LogLevel._4_Warning, DateTime.Now, category.ToString());
                LoggerCore.Instance.Push(item);
            }
        }
        public void Error(Exception ex, LogItemCategory category = LogItemCategory.PROGRAMMER)
        {
            if (IndividualLogLevel <= LogLevel._5_Error)
            {
                LogItem item = new LogItem(new ExceptionMessageObject(ex, string.Empty), Prefix, Suffix, LogLevel._5_Error, DateTime.Now, category.ToString());
                LoggerCore.Instance.Push(item);
            }
        }
        public void Error(Exception ex, string startMessage, LogItemCategory category = LogItemCategory.PROGRAMMER)
        {
            if (IndividualLogLevel <= LogLevel._5_Error)
            {
                LogItem item = new LogItem(new ExceptionMessageObject(ex, startMessage), Prefix, Suffix, LogLevel._5_Error, DateTime.Now, category.ToString());
                LoggerCore.Instance.Push(item);
            }
        }
        public void Warning(Exception ex, string startMessage, LogItemCategory category = LogItemCategory.PROGRAMMER)
        {
            if (IndividualLogLevel <= LogLevel._4_Warning)
            {
                LogItem item = new LogItem(new ExceptionMessageObject(ex, startMessage), Prefix, Suffix, LogLevel._4_Warning, DateTime.Now, category.ToString());
                LoggerCore.Instance.Push(item);
            }
        }
        /// <summary>
        /// Here the tag precedes startMessage, while the overload above takes startMessage before
        /// the category.
        /// </summary>
        public void Error(Exception ex, string tag, string startMessage)
        {
            if (IndividualLogLevel <= LogLevel._5_Error)
            {
                LogItem item = new LogItem(new ExceptionMessageObject(ex, startMessage), Prefix, Suffix, LogLevel._5_Error, DateTime.Now, tag);
                LoggerCore.Instance.Push(item);
            }
        }
        public void Warning(Exception ex, string tag, string startMessage)
        {
            if (IndividualLogLevel <= LogLevel._4_Warning)
            {
                LogItem item = new LogItem(new ExceptionMessageObject(ex, startMessage), Prefix, Suffix, LogLevel._4_Warning, DateTime.Now, tag);
                LoggerCore.Instance.Push(item);
            }
        }

        /// <summary>
        /// The bookmark must be closed first or enumeration throws; its items are pushed again as
        /// they are, without this logger's level test.
        /// </summary>
        public void LogBookMark(BookMark bm)
        {
            foreach(LogItem item in bm)
                LoggerCore.Instance.Push(item);
        }

        /// <summary>
        /// The color's enum name, such as "Red", fills the tag slot.
        /// </summary>
        public void Info(object msg, System.ConsoleColor color)
        {
            if (IndividualLogLevel <= LogLevel._2_Info)
            {
                LogItem item = new LogItem(msg, Prefix, Suffix, LogLevel._2_Info, DateTime.Now, color.ToString());
                LoggerCore.Instance.Push(item);
            }
        }

        public void Measurement(object msg, System.ConsoleColor color)
        {
            if (IndividualLogLevel <= LogLevel._3_Measurement)
            {
                LogItem item = new LogItem(msg, Prefix, Suffix, LogLevel._3_Measurement, DateTime.Now, color.ToString());
                LoggerCore.Instance.Push(item);
            }
        }

        public BookMark CreateBookmark(string name, int maxSize)
        {
            // Uses this logger's own level as the bookmark's filter.
            return LoggerCore.Instance.CreateBookmark(name, maxSize, this.IndividualLogLevel);
        }
        public BookMark CreateBookmark(string name, int maxSize, LogLevel logLevel)
        {
            return LoggerCore.Instance.CreateBookmark(name, maxSize, logLevel);
        }

        /// <summary>
        /// Disposing leaves the shared core and any stopwatches untouched.
        /// </summary>
        public void Dispose()
        {

        }
    }
}
