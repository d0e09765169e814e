using galverex.Serialization.ParameterNodes;
using System.IO;
using System.Text;

namespace galverex.IO.Stream
{
    /// <summary>
    /// An asynchronous binary writer that writes a <see cref="ParameterNodeCollection"/> xml definition.
    /// </summary>
    public sealed class AsyncNodeCollectionStreamWriter : AsyncObjectStreamWriter<ParameterNodeCollection>
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public AsyncNodeCollectionStreamWriter() : base() { }
        /// <summary>
        /// A constructor specifying the input parameters.
        /// </summary>
        /// <param name="outputStream"></param>
        /// <param name="sendBufferSize"></param>
        public AsyncNodeCollectionStreamWriter(System.IO.Stream outputStream, int sendBufferSize) : base(outputStream, sendBufferSize)
        {
            // Writing starts immediately, as in the binary writer.
            Start();
        }

        /// <summary>
        /// Converts a <see cref="ParameterNodeCollection"/> to a <see cref="byte"/> array by an <see cref="Encoding.UTF8"/> conversion process.
        /// </summary>
        protected override byte[] Convert(ParameterNodeCollection obj)
        {
            // The output is the collection's ToString text as UTF-8, with no separator added. The
            // reader finds documents by their declaration and closing tag, so the text must
            // contain both.
            return Encoding.UTF8.GetBytes(obj.ToString());
        }
    }
}
