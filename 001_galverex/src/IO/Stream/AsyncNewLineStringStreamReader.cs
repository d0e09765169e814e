namespace galverex.IO.Stream
{
    /// <summary>
    /// An <see cref="AsyncStringStreamReader"/> that reads a string object implementing a new line break.
    /// </summary>
    public class AsyncNewLineStringStreamReader : AsyncStringStreamReader
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public AsyncNewLineStringStreamReader() : base("\r\n") { }
    }
}
