using System.IO;
using System.Text;
using Quanorix.API.Exceptions;

namespace Quanorix.API.FileWriter
{
    public abstract class CSVFileWriterBase<T> 
    {
        public const string DEFAULT_FILE_VERSION = "1.0";

        public string FileName { get; set; }

        protected StringBuilder CSVStringBuilder { get; set; } = new StringBuilder();
        public int Version { get; protected set; }

        public CSVFileWriterBase(int version)
        {
            Version = version;
        }

        abstract protected void saveToFile(T result);

        public void SaveToFile(T result, string fileName)
        {
            // The header is written anew for each file, then the subclass appends its content and
            // the file is overwritten with the whole buffer. The "sep=," line tells spreadsheet
            // programs that the delimiter is a comma, and it must stay the very first line.
            CSVStringBuilder.Clear();
            CSVStringBuilder.AppendLine("sep=,");
            CSVStringBuilder.AppendLine($"File Writer, {this.GetType().Name}");
            CSVStringBuilder.AppendLine($"File Version, {DEFAULT_FILE_VERSION}");
            saveToFile(result);
            File.WriteAllText(fileName, CSVStringBuilder.ToString());
        }
    }
}
