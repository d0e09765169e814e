/*
 * Keeps recent rows of values, one value per named curve, in an in-memory circular buffer, and
 * also appends each row as tab-separated text to a file. Add checks a row against the curve names
 * and stores it in the buffer under one lock. It then queues the row under a second lock and
 * pulses a background thread. StartCapture creates that thread after writing the file header, and
 * the thread writes each queued row through AddToStream. Dispose waits for the queue to drain,
 * signals stop, joins the thread and closes the file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Linq;
using System.Threading;
using galverex.Collections;

namespace galverex.Log
{
    public class BufferedDataLogger : IDisposable
    {
        /// <summary>
        /// Raised at the end of every Add, on the caller's thread and outside both locks.
        /// </summary>
        public event Action<Object, DataLoggerEventArgs> OnItemAdded;

        private readonly string _filename;
        /// <summary>
        /// _mutex guards the buffer and thread startup; _writeMutex guards the queue and stop flag
        /// and is the monitor the writer thread waits on.
        /// </summary>
        private readonly Object _mutex = new Object();
        private readonly Object _writeMutex = new Object();
        private CircularBuffer<DataLogItem> _dataBuffer;
        private String[] _curveNames;
        private String _loggerDesc = string.Empty;
        private String _name = string.Empty;
        private StreamWriter _writer;
        private Thread _thread;
        /// <summary>
        /// Rows added before StartCapture also collect here and are written once the thread runs.
        /// </summary>
        private Queue<DataLogItem> _logItems = new Queue<DataLogItem>();
        private bool _isDisposed = false;
        private bool _stopRequested = false;

        /// <summary>
        /// With startCapture true the header is written at once, and Name and Description can no
        /// longer be set, so the header carries this name and an empty description.
        /// </summary>
        public BufferedDataLogger(string name, String filename, int bufferSize, bool startCapture, params String[] curveNames)
        {
            _name = name;
            _filename = filename;
            _dataBuffer = new CircularBuffer<DataLogItem>(bufferSize);
            this._curveNames = curveNames;
            LogStartTime = DateTime.Now;
            if (startCapture)
            {
                StartCapture();
            }
        }

        /// <summary>
        /// Call StartCapture after setting Name and Description so the header includes them.
        /// </summary>
        public BufferedDataLogger(string name, String filename, int bufferSize, params String[] curveNames)
        {
            _name = name;
            _filename = filename;
            _dataBuffer = new CircularBuffer<DataLogItem>(bufferSize);
            this._curveNames = curveNames;
            LogStartTime = DateTime.Now;
        }

        public void StartCapture()
        {
            lock (_mutex)
            {
                // A second call does nothing while a thread exists.
                if (_thread == null)
                {
                    _writer = new StreamWriter(_filename);
                    WriteHeader(_writer);
                    // A background thread does not keep the process alive.
                    _thread = new Thread(logger_thread) { Priority = ThreadPriority.BelowNormal, IsBackground = true };
                    _thread.Start();
                }
            }
        }

        public int BufferSize
        {
            get { return _dataBuffer.Size; }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_thread != null)
                {
                    throw new SystemException("Unable to change name of this logger when it is already running.");
                }
                _name = value;
            }
        }

        public string Description
        {
            get { return _loggerDesc; }
            set
            {
                if (_thread != null)
                {
                    throw new SystemException("Unable to change name of this logger when it is already running.");
                }
                _loggerDesc = value;
            }
        }

        public String[] CurveNames
        {
            // Returns a copy, so callers cannot change the logger's curve names.
            get { return _curveNames.ToArray(); }
        }

        public void Add(params object[] data)
        {
            DataLogItem logEntry;
            lock (_mutex)
            {
                // A logger with three curves needs exactly three values per call.
                if (data.Length != _curveNames.Length)
                {
                    throw new ArgumentException("Invalid number of data items");
                }
                logEntry = new DataLogItem(DateTime.Now, _curveNames, data);
                _dataBuffer.Write(logEntry);
            }

            lock (_writeMutex)
            {
                _logItems.Enqueue(logEntry);
                // Wakes the writer thread if it is waiting for an item.
                Monitor.Pulse(_writeMutex);
            }
            OnItemAdded?.Invoke(this, new DataLoggerEventArgs(logEntry));
        }

        public DataLogItem[] GetBuffer()
        {
            lock (_mutex)
            {
                // Returns a snapshot that later writes do not change.
                return _dataBuffer.ToArray();
            }
        }

        protected virtual void AddToStream(StreamWriter writer, DataLogItem item)
        {
            StringBuilder sb = new StringBuilder();
            // The first column is the row's own time since LogStartTime.
            sb.Append((item.Time - LogStartTime).TotalSeconds);
            sb.Append("\t");
            // The remaining columns are the row's values, joined with tabs.
            sb.AppendRange<object>(item.Values.Values, "\t");
            sb.AppendLine();
            writer.Write(sb.ToString());
        }

        protected virtual void WriteHeader(StreamWriter writer)
        {
            writer.WriteLine("Name      : " + _name);
            writer.WriteLine("Description: " + _loggerDesc);
            writer.WriteLine("LogStart   : " + LogStartTime.ToString());
            StringBuilder sb = new StringBuilder();
            sb.AppendRange(_curveNames, "\t");

            // LogTime labels the elapsed-seconds column that AddToStream writes first.
            writer.WriteLine("CurveNames : LogTime\t" + sb.ToString());
            writer.WriteLine();
        }

        public double LogDuration
        {
            get
            {
                // Measured from construction, not from StartCapture.
                return (DateTime.Now - LogStartTime).TotalSeconds;
            }
        }

        public DateTime LogStartTime
        {
            get;
        }

        public void Clear()
        {
            lock (_mutex)
            {
                // Replaces the buffer rather than emptying it; arrays already returned by
                // GetBuffer and rows still queued for the file are unaffected.
                _dataBuffer = new CircularBuffer<DataLogItem>(_dataBuffer.Size);
            }
        }

        private void logger_thread()
        {
            // An I/O error while writing a row drops that row; any other exception ends this thread
            // without being reported.
            try
            {
                while (_writer != null)
                {
                    DataLogItem item = null;
                    lock (_writeMutex)
                    {
                        // Looping rechecks the condition after each wakeup, so the thread only
                        // proceeds with an item or a stop request.
                        while (_logItems.Count <= 0 && !_stopRequested)
                        {
                            Monitor.Wait(_writeMutex);
                        }
                        // Stop wins over queued items, so rows still queued at this point are
                        // never written; Dispose waits before setting the flag for that reason.
                        if (_stopRequested)
                        {
                            break;
                        }
                        item = _logItems.Dequeue();
                    }
                    try
                    {
                        AddToStream(_writer, item);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
            catch
            {
            }
        }

        ~BufferedDataLogger()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                if (_writer != null)
                {
                    int delayCounter = 100;
                    // The counter allows 101 polls of 100 ms, so the wait lasts about ten seconds
                    // at most before stopping anyway.
                    while (_logItems.Count > 0 && delayCounter-- >= 0)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    lock (_writeMutex)
                    {
                        _stopRequested = true;
                        Monitor.Pulse(_writeMutex);
                    }
                    // Joining first ensures the thread has stopped writing before the writer is
                    // flushed and closed.
                    _thread.Join();
                    _writer.Flush();
                    _writer.Close();
                    _writer = null;
                    _thread = null;
                }
                // Set even when capture never started, so later calls do nothing.
                _isDisposed = true;
            }
        }
    }
}
