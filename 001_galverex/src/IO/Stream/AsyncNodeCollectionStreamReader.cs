using galverex.CollectionExtensions;
using galverex.Serialization.ParameterNodes;
using System.IO;
using System.Text;

namespace galverex.IO.Stream
{
    /// <summary>
    /// An asynchronous binary reader that reads a <see cref="ParameterNodeCollection"/> xml definition.
    /// </summary>
    public sealed class AsyncNodeCollectionStreamReader : AsyncObjectStreamReader<ParameterNodeCollection>
    {
        /// <summary>
        /// A document spans from the XML declaration to the closing Parameters tag, matched as
        /// UTF-8 bytes.
        /// </summary>
        private readonly byte[] nodeStart = Encoding.UTF8.GetBytes("<?xml");
        private readonly byte[] nodeEnd = Encoding.UTF8.GetBytes("</Parameters>");

        /// <summary>
        /// The default constructor.
        /// </summary>
        public AsyncNodeCollectionStreamReader() : base() { }
        /// <summary>
        /// A constructor that specifies the input parameters.
        /// </summary>
        /// <param name="inputStream"></param>
        /// <param name="rcvBufferSize"></param>
        public AsyncNodeCollectionStreamReader(System.IO.Stream inputStream, int rcvBufferSize) : base(inputStream, rcvBufferSize)
        {
            Start();
        }

        /// <summary>
        /// Find the <code>&lt;?xml</code> and <code>&lt;/Parameters&gt;</code> match.
        /// </summary>
        /// <param name="rawInput"></param>
        /// <returns></returns>
        protected override Range[] LocateMatch(byte[] rawInput)
        {
            int nodeStartIndex = rawInput.IndexOf(nodeStart, 0);
            // Both searches start at 0 independently. If an end tag comes before the first
            // declaration, the range is reversed.
            int nodeEndIndex = rawInput.IndexOf(nodeEnd, 0);

            if (nodeStartIndex == -1 || nodeEndIndex == -1)
                return null; // -> we didn't find a [nut, screw] match

            // return the first [nut, screw] match range
            return new Range[] { new Range(nodeStartIndex, nodeEndIndex + nodeEnd.Length) };
        }

        /// <summary>
        /// Parses a <see cref="byte"/> array to a <see cref="ParameterNodeCollection"/>.
        /// </summary>
        /// <param name="cutInput"></param>
        /// <returns></returns>
        protected override ParameterNodeCollection ParseRawInputData(byte[] cutInput)
        {
            using (var mem = new MemoryStream(cutInput))
                return ParameterNode.FromStream(mem);
        }
    }
}
