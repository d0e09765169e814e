/*
 * Receives UTF-8 text and hands the base reader one string per line, each ending with the Eol
 * marker.
 */
#region Using

using System;
using System.IO;
using System.Text;

#endregion

namespace galverex.IO.Stream
{
    /// <summary>
    ///     Reads UTF-8 strings, each terminated by the end-of-line marker <see cref="Eol"/>, asynchronously from an input stream.
    /// </summary>
    public class AsyncStringStreamReader : AsyncObjectStreamReader<string>
    {
        public string Eol { get; set; } = "\r\n";

        public AsyncStringStreamReader()
        {
        }

        protected AsyncStringStreamReader(string eol)
        {
            Eol = eol;
        }

        /// <summary>
        /// Returns at most one range, always starting at 0, that covers the first line plus its
        /// Eol. For "ab\r\ncd" this is Range(0, 4), so the parsed string keeps the "\r\n". Byte
        /// counts are used because character and byte positions differ for multi-byte characters.
        /// </summary>
        protected override Range[] LocateMatch(byte[] rawInput)
        {
            string text = Encoding.UTF8.GetString(rawInput);
            int idx = text.IndexOf(Eol);
            if (idx == -1) return null;
            int byteIdx = Encoding.UTF8.GetByteCount(text.Substring(0, idx));
            return new[] {new Range(0, byteIdx + Encoding.UTF8.GetByteCount(Eol))};
        }

        protected override string ParseRawInputData(byte[] cutInput)
        {
            return Encoding.UTF8.GetString(cutInput);
        }
    }
}
