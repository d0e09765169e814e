/*
 * Log writer that passes each item to a caller-supplied delegate and reports itself ready only
 * between Open and Close.
 */
using System;

namespace galverex.Log.Writer
{
    public class CallbackLogItemWriter : LogItemWriter
    {
        private readonly Action<LogItem> _writeCallback;
        private bool _isOpen;

        public CallbackLogItemWriter(Action<LogItem> writer)
        {
            this._writeCallback = writer ?? throw new ArgumentNullException(nameof(writer));
        }

        public override void Open()
        {
            this._isOpen = true;
        }

        public override void Close()
        {
            this._isOpen = false;
        }
        public override bool IsReady => _isOpen;
        public override void Write(LogItem logItem)
        {
            // LoggerCore calls this from a parallel loop after checking IsReady; an exception
            // thrown by the callback disables this writer there.
            this._writeCallback.Invoke(logItem);
        }
    }
}
