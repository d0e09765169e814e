using galverex.CollectionExtensions;

namespace galverex.IO.Stream
{
    /// <summary>
    /// An asynchronous binary reader.
    /// </summary>
    public class AsyncBinaryStreamReader : AsyncObjectStreamReader<byte[]>
    {
        /// <summary>
        /// Gets and sets the value for end of lines. Default: <code>{0x0D, 0x0A}</code>
        /// </summary>
        public byte[] Eol { get; set; } = new byte[] { 0x0D, 0x0A };

        /// <summary>
        /// Simple constructor.
        /// </summary>
        public AsyncBinaryStreamReader() : base() { }
        /// <summary>
        /// A constructor that specifies the end of lines values.
        /// </summary>
        protected AsyncBinaryStreamReader(byte[] eol) : base()
        {
            // Eol also has a public setter, so it can change while data is being read.
            Eol = eol;
        }

        /// <summary>
        /// Locates the first end of line in the input.
        /// </summary>
        /// <param name="rawInput"></param>
        /// <returns></returns>
        protected override Range[] LocateMatch(byte[] rawInput)
        {
            // A line ends at the first occurrence of the whole Eol sequence. The returned range
            // covers the line and its terminator, e.g. "ab\r\n" gives Range(0, 4).
            int index = rawInput.IndexOf(Eol, 0);

            if (index == -1)
                return null; // -> we didn't find a [nut, screw] match

            // return the first [nut, screw] match range
            return new[] { new Range(0, index + Eol.Length) };
        }

        /// <summary>
        /// Simply returns the input. Cool.
        /// </summary>
        protected override byte[] ParseRawInputData(byte[] cutInput)
        {
            return cutInput;
        }
    }
}
