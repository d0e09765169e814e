/*
 * Turns strings into UTF-8 bytes for the base writer and adds no separator.
 */
#region Using

using System;
using System.IO;
using System.Text;

#endregion

namespace galverex.IO.Stream
{
    public sealed class AsyncStringStreamWriter : AsyncObjectStreamWriter<string>
    {
        public AsyncStringStreamWriter() : base()
        {
        }
        /// <summary>
        /// Starts the threads at once; the parameterless constructor needs Init and then Start.
        /// </summary>
        public AsyncStringStreamWriter(System.IO.Stream outputStream, int sendBufferSize) : base(outputStream, sendBufferSize)
        {
            Start();
        }

        protected override byte[] Convert(string obj)
        {
            return Encoding.UTF8.GetBytes(obj);
        }
    }
}
