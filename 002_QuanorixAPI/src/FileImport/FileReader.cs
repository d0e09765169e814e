/*
 * Base for readers that turn a file or a byte array into a DataBlob subtype. A subclass parses the
 * content in fromStreamReader, and Read then stores the raw content in the result's Data.
 */
using Quanorix.API.Test;
using System.IO;

namespace Quanorix.API.FileImport
{
    public abstract class FileReader<T> where T : DataBlob
    {
        protected galverex.Log.Logger _logger;


        

        /// <summary>
        /// Must return a non-null object, because both Read overloads assign its Data right
        /// afterwards.
        /// </summary>
        protected abstract T fromStreamReader(StreamReader reader , int chipid);

        public T Read(string filename, int chipid = 0)
        {
            T fileBlob;
            fileBlob = default(T);
            
            using (var reader = new StreamReader(filename))
            {
                fileBlob = fromStreamReader(reader, chipid);
                // Rewinding the base stream is not enough on its own, because the reader's buffer
                // still holds text it has already read. The buffer is discarded before the whole
                // file is read again line by line, and each line is given a '\n' ending.
                reader.BaseStream.Seek(0, SeekOrigin.Begin);
                reader.DiscardBufferedData();
                var text = string.Empty;
                while(!reader.EndOfStream)
                {
                    text = text + reader.ReadLine() + '\n';
                }
                fileBlob.Data = DataBlob.StringToBlobArray(text);
            }

            return fileBlob;
        }

        /// <summary>
        /// The byte array is stored as given.
        /// </summary>
        public T Read(byte[] data, int chipid = 0)
        {
            T fileBlob;
            fileBlob = default(T);

            using (var reader = new StreamReader(new MemoryStream(data)))
            {
                fileBlob = fromStreamReader(reader, chipid);
                fileBlob.Data = data;
            }

            return fileBlob;
        }

        

    }
}
