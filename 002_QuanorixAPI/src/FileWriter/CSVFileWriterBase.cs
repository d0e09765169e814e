using System.IO;
using System.Text;
using Quanorix.API.Exceptions;

namespace Quanorix.API.FileWriter
{
    public abstract class CSVFileWriterBase<T> 
    {
        public const string DEFAULT_FILE_VERSION = "1.0";

        public string FileName { get; set; }

        /// <summary>
        /// The builder is never cleared, so reusing one writer to save twice appends the second
        /// result after the first.
        /// </summary>
        protected StringBuilder CSVStringBuilder { get; set; } = new StringBuilder();
        public int Version { get; protected set; }

        public CSVFileWriterBase(int version)
        {
            Version = version;

            // The "sep=," line tells spreadsheet programs that the delimiter is a comma, and it
            // must stay the very first line.
            CSVStringBuilder.AppendLine("sep=,");
            CSVStringBuilder.AppendLine($"File Writer, {this.GetType().Name}");
            CSVStringBuilder.AppendLine($"File Version, {Version}");
        }

        abstract protected void saveToFile(T result);

        public void SaveToFile(T result, string fileName)
        {
            // The subclass appends its content to the header first, and the file is then
            // overwritten with the whole buffer.
            saveToFile(result);
            File.WriteAllText(fileName, CSVStringBuilder.ToString());
        }
    }
}
