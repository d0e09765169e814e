/*
 * Writes log items as <msg> elements into a series of UTF-8 XML part files under a per-session
 * folder named after the start date and time, and offers helpers that archive or delete older day
 * folders. The constructor creates the first part file and writes the XSL stylesheet beside it if
 * missing. Open writes the header and root element, and Write or WriteBitmap each append one
 * element under _mutex. After every element the closing root tag is written and the stream moves
 * back over it, so the file on disk stays well-formed between writes. Each write bumps a counter,
 * and when it reaches ItemAlarmCnt an event handler closes the current part and opens the next
 * one.
 */
using galverex.Collections;
using galverex.Exceptions;
using galverex.StringManipulations;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;

namespace galverex.Log.Writer
{
    public sealed class XmlLogItemWriter : LogItemWriter
    {
        private const string XML_HEADER = "<?xml version='1.0' encoding='utf-8'?>";
        /// <summary>
        /// Opening root tag. Its closing form "&lt;/XMLLog&gt;" is one character longer, which is
        /// why the seeks below go back ROOT_NODE.Length + 1 = 9 bytes, since these ASCII characters
        /// take one byte each in UTF-8.
        /// </summary>
        private const string ROOT_NODE = "<XMLLog>";
        /// <summary>
        /// The relative href makes a viewer look for xmllog.xsl in the same session folder, which
        /// is where CreateXSLFile writes it.
        /// </summary>
        private const string XML_STYLESHEET = "<?xml-stylesheet type='text/xsl' href='xmllog.xsl'?>";

        #region "Fields"
        private readonly string _mainLogPath;
        private readonly string _sessionLogPath;
        private readonly string _xmlLogFileName;
        /// <summary>
        /// Zero-based part number, printed with four digits into each file name. Only the rollover
        /// handler increments it.
        /// </summary>
        private int _xmlLogPart;
        /// <summary>
        /// Stream of the current part file. The constructor and the rollover handler create it, and
        /// Open wraps it in _writer.
        /// </summary>
        private Stream _stream;
        /// <summary>
        /// Null until Open and again after Close. Write checks it before writing.
        /// </summary>
        private StreamWriter _writer;
        /// <summary>
        /// Guards _writer, _stream and the item counter across Write, WriteBitmap, Open and Close.
        /// </summary>
        private readonly object _mutex = new object();
        /// <summary>
        /// Every part file created since construction, in creation order. LogFiles exposes it as a
        /// copy.
        /// </summary>
        private readonly List<string> _logFiles = new List<string>();
        #endregion

        #region "PublicAttributes"
        public event EventHandler<EventArgs> ItemCntAlarm;

        /// <summary>
        /// Items written to the current part. It resets to zero at each rollover.
        /// </summary>
        private volatile uint _itemCnt;
        /// <summary>
        /// Rollover threshold. The value uint.MaxValue means no rollover until the constructor sets
        /// it from maxLogEntriesPerFile.
        /// </summary>
        private volatile uint _itemAlarmCnt = uint.MaxValue;
        public uint ItemAlarmCnt
        {
            get => _itemAlarmCnt;
            set => _itemAlarmCnt = value;
        }
        #endregion

        /// <summary>
        /// True only while both the stream and the writer exist, that is between Open and Close of
        /// a successfully created part.
        /// </summary>
        public override bool IsReady => _stream is object & _writer is object;

        /// <summary>
        /// Creates the session folder and the first part file (Part0000) but writes nothing into
        /// it, so Open must be called before items are recorded. maxLogEntriesPerFile sets how many
        /// items go into each part before the next one starts.
        /// </summary>
        public XmlLogItemWriter(string logpath, uint maxLogEntriesPerFile = 10000U, string filePrefix = null)
        {
            _mainLogPath = logpath;
            // The session folder is logpath/yyMMdd/HHmmss, the day-folder layout that
            // ArchiveOldLogs and DeleteOldLogs later parse.
            _sessionLogPath = Path.Combine(_mainLogPath, GetDateNowString(), GetTimeNowString());
            try
            {
                _ = Directory.CreateDirectory(_sessionLogPath);
                if (filePrefix is null)
                {
                    // Without a prefix, the entry assembly's name is used.
                    filePrefix = Assembly.GetEntryAssembly().GetName().Name;
                }

                // The base name holds the prefix, the start time and the word Part, and the part
                // number is appended per file. With prefix App and part 3, the name ends in
                // _Part0003.xml.
                _xmlLogFileName = string.Format("{0}_{1:ddMMyy_HHmmss}_Part", filePrefix, DateTime.Now);
                string logFile = Path.Combine(_sessionLogPath, string.Format("{0}{1:0000}.xml", _xmlLogFileName, _xmlLogPart));
                // FileMode.Create overwrites an existing file of the same name.
                _stream = new FileStream(logFile, FileMode.Create);
                _logFiles.Add(logFile);
                ItemAlarmCnt = maxLogEntriesPerFile;
                CreateXSLFile(_sessionLogPath);
                // This subscription wires the item counter to the file rollover in
                // Logger_ItemCntAlarm.
                ItemCntAlarm += Logger_ItemCntAlarm;
            }
            catch (Exception ex)
            {
                // Errors only go to the console. The object is still constructed, but it may be
                // left without a stream, in which case IsReady stays false.
                System.Console.WriteLine("Logger creation error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Formats the item outside the lock, then appends it and advances the rollover counter
        /// under _mutex. Bitmaps take a separate path.
        /// </summary>
        public override void Write(LogItem logItem)
        {
            if (logItem.Msg is Bitmap)
            {
                WriteBitmap(logItem);
                return;
            }
            object messageObject;
            // Exception messages are passed on as a new ExceptionMessageObject built from the same
            // exception and start message.
            if (logItem.Msg is ExceptionMessageObject exceptionMsg)
            {
                messageObject = new ExceptionMessageObject(exceptionMsg.Exception, exceptionMsg.StartMessage);
            }
            else
            {
                messageObject = logItem.Msg;
            }

            StringBuilder sb = new StringBuilder();
            // Attributes follow a fixed order: time, level and thread, then prefix, suffix, repeat
            // data, type and tag when present.
            _ = sb.Append("<msg time='" + logItem.TimeStamp.ToString() + "' ");
            _ = sb.Append("level='" + logItem.Level + "' ");
            _ = sb.Append("thread='");
            _ = sb.Append(logItem.ThreadId);
            _ = sb.Append("' ");

            if (logItem.Prefix is object)
            {
                // Free text goes through XmlSpecialCharConverter.Purge before it is placed between
                // single quotes.
                _ = sb.Append("prefix='" + XmlSpecialCharConverter.Purge(logItem.Prefix) + "' ");
            }

            if (logItem.Suffix is object)
            {
                _ = sb.Append("suffix='" + XmlSpecialCharConverter.Purge(logItem.Suffix) + "' ");
            }

            // A repeated message records the total number of occurrences, so RepeatedMessage 2
            // gives count='3', followed by the span in seconds.
            if (logItem.RepeatedMessage > 0)
            {
                _ = sb.Append("count='" + (logItem.RepeatedMessage + 1).ToString() + "' ");
                _ = sb.Append("span='" + logItem.RepeatedTimeSpan.TotalSeconds.ToString() + "' ");
            }

            _ = sb.Append("type='" + logItem.Msg.GetType().Name + "' ");

            // When a tag is present, the tag attribute also closes the start tag; otherwise a bare
            // '>' closes it.
            if (logItem.Tag is object)
            {
                _ = sb.Append("tag='" + XmlSpecialCharConverter.Purge(logItem.Tag) + "'>");
            }
            else
            {
                _ = sb.Append(">");
            }

            // The message text comes from Utilities.GetMessageObjectString and is purged like the
            // attributes.
            _ = sb.Append(XmlSpecialCharConverter.Purge(Utilities.GetMessageObjectString(messageObject, true)));
            _ = sb.Append("</msg>");

            lock (_mutex)
            {
                // Before Open or after Close the item is not written, but the counter below still
                // advances.
                if (_writer is object)
                {
                    _writer.WriteLine(sb);
                    // On a seekable stream, the closing root tag is written and flushed, then the
                    // position moves back 9 bytes to the start of that tag. The next element
                    // therefore overwrites it, and the file is complete XML after every write. A
                    // non-seekable stream is only flushed.
                    if (_writer.BaseStream.CanSeek)
                    {
                        _writer.Write(ROOT_NODE.Replace("<", "</"));
                        _writer.Flush();
                        _ = _writer.BaseStream.Seek(-ROOT_NODE.Length - 1, SeekOrigin.End);
                    }
                    else
                    {
                        _writer.Flush();
                    }
                }

                // Counting happens inside the lock, so any rollover it triggers runs while _mutex
                // is held.
                IncrementAlarmCouter();
            }
        }

        /// <summary>List contains all opened log file names in all time since logger object has been created</summary>
        public IEnumerable<string> LogFiles => _logFiles.ToArray();

        /// <summary>Moves all old logs' directories to directories with respect to month scheme (readable when browsing). This operation is slow synchronously !</summary>
        public void ArchiveOldLogs(Logger logger, string logPath)
        {
            try
            {
                DateTime timeNow = DateTime.Now;
                List<KeyValuePair<string, string>> archivedPaths = new List<KeyValuePair<string, string>>();
                // logPath is expected to end with one separator. It is dropped for listing but
                // kept in rootPath, so stripping rootPath from a full path leaves the bare folder
                // name.
                string[] dirs = Directory.GetDirectories(logPath.Substring(0, logPath.Length - 1));
                string rootPath = Path.GetFullPath(logPath);
                foreach (string dir in dirs)
                {
                    string fullDir = Path.GetFullPath(dir);
                    string subDir = fullDir.Replace(rootPath, string.Empty);
                    // Six characters are read as yyMMdd. The day is parsed only to check that it
                    // is numeric.
                    if (subDir.Length == 6)
                    {
                        try
                        {
                            int year = int.Parse(subDir.Substring(0, 2));
                            int month = int.Parse(subDir.Substring(2, 2));
                            _ = int.Parse(subDir.Substring(4, 2));
                            // A day folder moves when its two-digit year or its month differs from
                            // today's, so folders from the current month stay in place.
                            if (timeNow.Year % 100 != year || timeNow.Month != month)
                            {
                                // The target is rootPath plus Archive_ followed by the year and
                                // month, each zero-padded to two digits.
                                string archivePath = string.Format("{0}Archive_{1:00}{2:00}", rootPath, year, month);
                                archivedPaths.Add(new KeyValuePair<string, string>(fullDir, archivePath));
                            }
                        }
                        catch (Exception ex)
                        {
                            // A six-character name that fails to parse is logged and skipped, and
                            // the loop goes on.
                            logger.Error(ex, LogItemCategory.PROGRAMMER);
                        }
                    }
                    else if (!subDir.StartsWith("Archive_"))
                    {
                        logger.Error("Strange subdirectory: " + subDir, LogItemCategory.PROGRAMMER);
                    }
                }
                // Moves run only after the listing loop has finished, over the collected pairs.
                // Each archive folder is created on first use.
                foreach (KeyValuePair<string, string> pair in archivedPaths)
                {
                    if (!Directory.Exists(pair.Value))
                    {
                        _ = Directory.CreateDirectory(pair.Value);
                    }

                    string dest = Path.Combine(pair.Value, pair.Key.Replace(rootPath, string.Empty));
                    // The day folder keeps its own name inside the archive folder.
                    Directory.Move(pair.Key, dest);
                    logger.Debug(string.Format("Archived log directory {0} in {1}", pair.Key.Replace(rootPath, string.Empty), dest.Replace(rootPath, string.Empty)));
                }
            }
            catch
            {
                // Any failure in listing, creating or moving ends the remaining moves and is
                // written only to the debug output.
                Debug.WriteLine("Strange things happened when archiving log directories");
            }
        }

        /// <summary>Delete all older log directories before given timespan. This operation is slow synchronously !</summary>
        public void DeleteOldLogs(ILogger logger, string logPath, TimeSpan timespanBeforeDelete, bool isDeleteArchive = true)
        {
            // A zero timespan switches deletion off.
            if (timespanBeforeDelete.Equals(TimeSpan.Zero))
            {
                logger.Info("Did not delete any log folder, because option is deactivated", LogItemCategory.PROGRAMMER);
                return;
            }
            try
            {
                DateTime timeNow = DateTime.Now;
                string[] dirs = Directory.GetDirectories(logPath);
                string rootPath = Path.GetFullPath(logPath);
                foreach (string dir in dirs)
                {
                    string fullDir = Path.GetFullPath(dir);
                    string subDir = fullDir.Replace(rootPath, string.Empty);
                    if (subDir.Length == 6)
                    {
                        //yyMMdd with MM the month, 01-january,... 12-december
                        try
                        {
                            // A day folder yyMMdd is dated at midnight of that day in year
                            // 2000+yy. With a 7-day span, a folder dated day D is deleted by any
                            // run later than D plus 7 days at 00:00.
                            DateTime logDate = new DateTime(2000 + int.Parse(subDir.Substring(0, 2)), int.Parse(subDir.Substring(2, 2)), int.Parse(subDir.Substring(4, 2)));
                            if ((timeNow - logDate) > timespanBeforeDelete)
                            {
                                // Deletion is recursive and removes the folder together with all
                                // part files in it.
                                Directory.Delete(dir, true);
                                logger.Debug("Deleted log directory " + subDir);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad name or a failed delete is logged, and the loop continues with
                            // the next folder.
                            logger.Error(ex, string.Format("Exception when tried to delete log directory \"{0}\"", subDir), LogItemCategory.PROGRAMMER);
                        }
                    }
                    else if (subDir.StartsWith("Archive_") & isDeleteArchive)
                    {
                        //yyMM
                        string archiveDate = subDir.Replace("Archive_", string.Empty);
                        // An archive folder name must be Archive_ followed by exactly four
                        // characters, read as yyMM.
                        if (archiveDate.Length == 4)
                        {
                            // Parse failures here are caught only by the outer handler, which ends
                            // the pass.
                            int year = 2000 + int.Parse(archiveDate.Substring(0, 2));
                            int month = int.Parse(archiveDate.Substring(2, 2));
                            DateTime dirDate = new DateTime(year, month, DateTime.DaysInMonth(year, month)); //take last day of archived month
                            if ((timeNow - dirDate) > timespanBeforeDelete) //archived directory last entry are older that delay, delete
                            {
                                Directory.Delete(dir, true);
                                logger.Debug("Deleted log directory " + subDir);
                            }
                        }
                        else
                        {
                            logger.Error(string.Format("Invalid subdirectory (\"{0}\") in logs", subDir), LogItemCategory.PROGRAMMER);
                        }
                    }
                    else
                    {
                        // Any other name, including Archive_ folders when isDeleteArchive is
                        // false, is reported and left in place.
                        logger.Error(string.Format("Invalid subdirectory (\"{0}\") in logs", subDir), LogItemCategory.PROGRAMMER);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure to list the folder is logged, and nothing is retried.
                logger.Error(ex, "Exception when tried to delete old log directories", LogItemCategory.PROGRAMMER);
            }
        }

        /// <summary>
        /// Wraps the current _stream in a UTF-8 writer, then writes the XML declaration, the
        /// stylesheet instruction and the opening root tag. It needs a stream from the constructor
        /// or the rollover handler, and it runs again after each rollover.
        /// </summary>
        public override void Open()
        {
            lock (_mutex)
            {
                _writer = new StreamWriter(_stream, Encoding.UTF8);
                _writer.WriteLine(XML_HEADER);
                _writer.WriteLine(XML_STYLESHEET);
                _writer.WriteLine(ROOT_NODE);
                // Same close-and-seek-back step as in Write, so an empty part already reads as a
                // valid document.
                if (_writer.BaseStream.CanSeek)
                {
                    _writer.Write(ROOT_NODE.Replace("<", "</"));
                    _writer.Flush();
                    _ = _writer.BaseStream.Seek(-ROOT_NODE.Length - 1, SeekOrigin.End);
                }
                else
                {
                    _writer.Flush();
                }
            }
        }

        /// <summary>
        /// Flushes and disposes the writer, which also closes the part file, then clears both
        /// fields, so a second call does nothing. After Close, a new stream must be assigned before
        /// Open can run again.
        /// </summary>
        public override void Close()
        {
            lock (_mutex)
            {
                if (_writer is object)
                {
                    _writer.Flush();
                    _writer.Close();
                    _writer.Dispose();
                    _writer = null;
                    _stream = null;
                }
            }
        }

        #region "PrivateMethods"
        /// <summary>
        /// Called with _mutex held. When the count reaches _itemAlarmCnt, it resets to zero and
        /// raises ItemCntAlarm synchronously. With the default of 10000, the 10000th item is the
        /// last one in its part.
        /// </summary>
        private void IncrementAlarmCouter()
        {
            _itemCnt++;
            if (_itemCnt >= _itemAlarmCnt)
            {
                _itemCnt = 0U;
                // The handler calls Close and Open, which lock _mutex again. Monitor locks are
                // reentrant for the same thread, so this does not block.
                ItemCntAlarm.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stores a bitmap as a JPEG, base64-encoded as the element text, using the same
        /// close-and-seek-back step and counting as Write.
        /// </summary>
        private void WriteBitmap(LogItem log)
        {
            // Write calls this only for Bitmap messages; any other value throws here.
            if (log.Msg is not Bitmap bmp)
            {
                throw new Exception("Image type not supported: " + (log.Msg?.GetType().Name ?? "<null>"));
            }

            string jpegString;
            using (MemoryStream memory = new MemoryStream())
            {
                bmp.Save(memory, System.Drawing.Imaging.ImageFormat.Jpeg);
                jpegString = Convert.ToBase64String(memory.GetBuffer(), Base64FormattingOptions.None);
            }
            StringBuilder sb = new StringBuilder();
            _ = sb.Append("<msg time='" + log.TimeStamp.ToString() + "' ");
            _ = sb.Append("level='" + log.Level + "' ");
            _ = sb.Append("prefix='" + log.Prefix + "' ");
            _ = sb.Append("suffix='" + log.Suffix + "' ");
            _ = sb.Append("type='" + bmp.GetType().Name + "' ");
            _ = sb.Append("tag='" + XmlSpecialCharConverter.Purge(log.Tag) + "'>");
            _ = sb.Append(jpegString);
            _ = sb.Append("</msg>");
            lock (_mutex)
            {
                _writer.WriteLine(sb);
                if (_writer.BaseStream.CanSeek)
                {
                    _writer.Write(ROOT_NODE.Replace("<", "</"));
                    _writer.Flush();
                    _ = _writer.BaseStream.Seek(-ROOT_NODE.Length - 1, SeekOrigin.End);
                }
                else
                {
                    _writer.Flush();
                }
                IncrementAlarmCouter();
            }
        }

        /// <summary>
        /// Writes the embedded Resource.xmllog text as xmllog.xsl into the session folder, matching
        /// the href in XML_STYLESHEET. An existing file is kept.
        /// </summary>
        private void CreateXSLFile(string directory)
        {
            string xslfileName = Path.Combine(directory, "xmllog.xsl");
            if (!File.Exists(xslfileName))
            {
                using StreamWriter sw = new StreamWriter(xslfileName) { AutoFlush = true };
                sw.Write(Resource.xmllog);
                sw.Close();
            }
        }

        /// <summary>
        /// Rolls over to the next part: increments the part number, closes the current file,
        /// creates the next file with the same base name, reopens it with a fresh header and
        /// records its path. The order matters because Close clears the old stream and Open needs
        /// the new one, so part 0 is followed by _Part0001.xml.
        /// </summary>
        private void Logger_ItemCntAlarm(object sender, EventArgs e)
        {
            _xmlLogPart++;
            Close();
            string xmlLogFile = Path.Combine(_sessionLogPath, string.Format("{0}{1:0000}.xml", _xmlLogFileName, _xmlLogPart));
            _stream = new FileStream(xmlLogFile, FileMode.Create);
            Open();
            _logFiles.Add(xmlLogFile);
        }

        private static string GetDateNowString()
        {
            // Date folder name yyMMdd, the six-character form that the archive and delete helpers
            // parse.
            return string.Format("{0:yyMMdd}", DateTime.Now);
        }

        private static string GetTimeNowString()
        {
            // Time folder name HHmmss, placed inside the date folder.
            return string.Format("{0:HHmmss}", DateTime.Now);
        }
        #endregion
    }
}
