using System.IO;

namespace galverex.IO.Stream
{
    /// <summary>
    /// An asynchronous binary writer.
    /// </summary>
    public sealed class AsyncBinaryStreamWriter : AsyncObjectStreamWriter<byte[]>
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public AsyncBinaryStreamWriter() : base() { }
        /// <summary>
        /// Write binary data to <paramref name="outputStream"/> with buffered output operations.
        /// </summary>
        /// <param name="outputStream">The stream to write to.</param>
        /// <param name="sendBufferSize">The size of the write buffer size.</param>
        public AsyncBinaryStreamWriter(System.IO.Stream outputStream, int sendBufferSize) : base(outputStream, sendBufferSize)
        {
            // Writing starts as soon as the object is built; the parameterless constructor does
            // not call Start.
            Start();
        }

        /// <summary>
        /// Simply returns the input. Cool.
        /// </summary>
        protected override byte[] Convert(byte[] obj)
        {
            return obj;
        }
    }
}
