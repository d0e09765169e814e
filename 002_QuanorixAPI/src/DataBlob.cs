namespace Quanorix.API
{
    using System.ComponentModel;
    using galverex.DataBinding;
    using System.Text;

    public class DataBlob : NotifyPropertyChanged
    {
        [Browsable(false)]
        public byte[] Data { get; set; }

        /// <summary>
        /// Converts a byte array to a string. Useful for copy&paste into the source code.
        /// </summary>
        public string DataString
        {
            // Encoding.Default is the machine's ANSI code page, so the string and bytes only
            // round-trip on machines sharing that code page. Throws if Data is null.
            get { return Encoding.Default.GetString(Data); }
        }

        /// <summary>
        /// Converts a string to a BlobArray. Useful for copy&paste into the source code.
        /// </summary>
        /// <param name="data">String which should be converted</param>
        public static byte[] StringToBlobArray(string data)
        {
            // Uses the same Encoding.Default as DataString, so the two convert back and forth on
            // one machine.
            return Encoding.Default.GetBytes(data);
        }
    }
}
