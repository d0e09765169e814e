using System;
using System.Globalization;
using System.Linq;
using galverex.Serialization.ParameterNodes;
using Quanorix.API.Definitions;
using Quanorix.API.Product;

namespace Quanorix.API.Hardware
{
    /// <summary>
    /// Look-up table of 256 12-bit corrections. In OTP the entries are packed two into three
    /// bytes, low bits first: entry 2k fills byte 3k and the low nibble of byte 3k+1, entry 2k+1
    /// the high nibble of byte 3k+1 and byte 3k+2, so the table takes 384 bytes. As text (the
    /// database form) it is 256 hexadecimal values separated by commas, semicolons or white space.
    /// </summary>
    [ParameterNode]
    public class EncoderLUT : EncoderConfigurationBase
    {
        public const int NUMBER_OF_ENTRIES = 256;
        public const int OTP_LENGTH = NUMBER_OF_ENTRIES * 3 / 2;

        LUTOption _lutOption = new LUTOption(0, 0);
        LUTEntry[] _entries;

        EncoderLUT()
        { }

        /// <summary>
        /// A new table holds zeros, i.e. no correction, and the "not programmed" option.
        /// </summary>
        public EncoderLUT(ConfigurationLocation loc) : base(loc)
        {
            _entries = new LUTEntry[NUMBER_OF_ENTRIES];
            for (int i = 0; i < NUMBER_OF_ENTRIES; i++)
                _entries[i] = new LUTEntry((ushort)i, 0);
        }

        [ParameterNodeProperty(IgnoreReadingNonExistant = true)]
        public LUTOption LUTOption { get { return _lutOption; } set { ChangeProperty(ref _lutOption, value); } }

        [ParameterNodeProperty]
        public LUTEntry[] Entries { get { return _entries; } set { ChangeProperty(ref _entries, value); } }

        /// <summary>
        /// Set by the linearisation when a correction beyond ±45° had to be clipped.
        /// </summary>
        public bool LutSaturatedAtLinearization { get; set; }

        /// <summary>
        /// Fills the entries from the 384 OTP bytes.
        /// </summary>
        public void FromOTPDataArray(byte[] data)
        {
            if (data == null || data.Length != OTP_LENGTH)
                throw new ArgumentException($"LUT data must be {OTP_LENGTH} bytes.", nameof(data));
            for (int k = 0; k < NUMBER_OF_ENTRIES / 2; k++)
            {
                _entries[2 * k].HexValue = (ushort)(data[3 * k] | ((data[3 * k + 1] & 0x0F) << 8));
                _entries[2 * k + 1].HexValue = (ushort)((data[3 * k + 1] >> 4) | (data[3 * k + 2] << 4));
            }
            RaisePropertyChanged(nameof(Entries));
        }

        /// <summary>
        /// Packs the entries into the 384 OTP bytes; the inverse of FromOTPDataArray.
        /// </summary>
        public byte[] ToOTPDataArray()
        {
            byte[] data = new byte[OTP_LENGTH];
            for (int k = 0; k < NUMBER_OF_ENTRIES / 2; k++)
            {
                ushort e0 = _entries[2 * k].HexValue, e1 = _entries[2 * k + 1].HexValue;
                data[3 * k] = (byte)e0;
                data[3 * k + 1] = (byte)(((e0 >> 8) & 0x0F) | ((e1 & 0x0F) << 4));
                data[3 * k + 2] = (byte)(e1 >> 4);
            }
            return data;
        }

        /// <summary>
        /// Reads the text form: 256 hexadecimal values, with or without "0x". Throws
        /// FormatException on another count or a value that is not 12-bit hex.
        /// </summary>
        public void FromString(string text)
        {
            var tokens = text.Split(new[] { ',', ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length != NUMBER_OF_ENTRIES)
                throw new FormatException($"LUT text holds {tokens.Length} values, {NUMBER_OF_ENTRIES} expected.");
            var values = new ushort[NUMBER_OF_ENTRIES];
            for (int i = 0; i < NUMBER_OF_ENTRIES; i++)
            {
                var token = tokens[i].StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? tokens[i].Substring(2) : tokens[i];
                if (!ushort.TryParse(token, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out values[i]) || values[i] > 0xFFF)
                    throw new FormatException($"LUT value {i} \"{tokens[i]}\" is not a 12-bit hexadecimal number.");
            }
            for (int i = 0; i < NUMBER_OF_ENTRIES; i++)
                _entries[i].HexValue = values[i];
            RaisePropertyChanged(nameof(Entries));
        }

        /// <summary>
        /// Loads a table saved as a ParameterNode XML file (ToFile).
        /// </summary>
        public void FromFile(string fileName)
        {
            ParameterNodeExtension.FromFile(this, fileName);
        }

        /// <summary>
        /// The text form read by FromString, 16 values a line.
        /// </summary>
        public override string ToString()
        {
            return string.Join(Environment.NewLine, Enumerable.Range(0, NUMBER_OF_ENTRIES / 16)
                .Select(r => string.Join(",", _entries.Skip(r * 16).Take(16).Select(e => "0x" + e.HexValue.ToString("X3")))));
        }

        public override void CopyFrom(EncoderConfigurationBase src)
        {
            var temp = src as EncoderLUT;
            if (temp != null)
            {
                for (int i = 0; i < NUMBER_OF_ENTRIES; i++)
                    _entries[i].HexValue = temp.Entries[i].HexValue;
                LUTOption = temp.LUTOption;
                LutSaturatedAtLinearization = temp.LutSaturatedAtLinearization;
                RaisePropertyChanged(nameof(Entries));
            }
        }

        /// <summary>
        /// Equal when the option and every entry value agree.
        /// </summary>
        public override bool Equals(object obj)
        {
            var temp = obj as EncoderLUT;
            return temp != null && Equals(temp.LUTOption, LUTOption) && temp.Entries.Select(e => e.HexValue).SequenceEqual(Entries.Select(e => e.HexValue));
        }

        public override int GetHashCode()
        {
            return Entries.Aggregate(17, (h, e) => h * 31 + e.HexValue);
        }

        public override void SetConfig(ParameterNode node) { }

        public override ParameterNode GetConfig()
        {
            // The option and entries are serialized through their properties
            return null;
        }
    }
}
