using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace galverex.StringManipulations
{
    public class StringCompressor
    {
        /// <summary>
        /// Layout before Base64: a 4-byte length of the encoded string, then the gzip data, with
        /// the whole block encrypted when a password is given.
        /// </summary>
        public static string Compress(string str, Encoding enc, string password)
        {
            var data = enc.GetBytes(str);
            var ms = new MemoryStream();

            // leaveOpen is true, so ms can still be read after disposing gzip writes its final
            // block.
            using (GZipStream gzip = new GZipStream(ms, CompressionMode.Compress, true)) {
                gzip.Write(data, 0, data.Length);
            }

            ms.Position = 0;
            var cdata = new byte[ms.Length];
            ms.Read(cdata, 0, cdata.Length);
            
            var buffer = new byte[cdata.Length + 4];
            Buffer.BlockCopy(cdata, 0, buffer, 4, cdata.Length);
            // BitConverter uses the machine's byte order, so writer and reader must have the same
            // endianness.
            Buffer.BlockCopy(BitConverter.GetBytes(data.Length), 0, buffer, 0, 4);

            if(password != null) buffer = StringEncrypter.EncryptData(buffer, password);

            return Convert.ToBase64String(buffer);
        }

        public static string Compress(string str, Encoding enc)
        {
            return Compress(str, enc, null);
        }

        public static string Decompress(string compressedStr, Encoding enc, string password)
        {
            var data = Convert.FromBase64String(compressedStr);
            if(password != null) data = StringEncrypter.DecryptData(data, password);

            using (var ms = new MemoryStream())
            {
                // The length prefix sizes the output exactly, and the loop is needed because Read
                // may return fewer bytes than asked for.
                var dataLength = BitConverter.ToInt32(data, 0);
                ms.Write(data, 4, data.Length - 4);

                var buffer = new byte[dataLength];

                ms.Position = 0;
                using (GZipStream gzip = new GZipStream(ms, CompressionMode.Decompress)) {
                    int total = 0, read;
                    while (total < buffer.Length && (read = gzip.Read(buffer, total, buffer.Length - total)) > 0)
                        total += read;
                    // If the stream ends early, the rest of buffer stays zero and is decoded too.
                    return enc.GetString(buffer);
                }
            }
        }

        public static string Decompress(string compressedStr, Encoding enc)
        {
            return Decompress(compressedStr, enc, null);
        }
    }
}
