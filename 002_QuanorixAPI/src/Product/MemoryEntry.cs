/*
 * Holds one labelled memory cell with an OTP address, an optional RAM address and a data byte for
 * each address. Either byte raises a change notification when it is set.
 */
using galverex.DataBinding;
using System;

namespace Quanorix.API.Product
{
    public class MemoryEntry : NotifyPropertyChanged
    {
        // Properties
        public String Label { get; private set; } = "Not defined label";

        /// <summary>
        /// Both bytes start at 255 when no value is given.
        /// </summary>
        private Byte _data = 255;
        private Byte _ramdata = 255;

        // Constructors
        public MemoryEntry(String label, UInt16 otpAddress, UInt16 ramAddress = 0xffff, Byte data = 255, Byte ramData = 255) : base()
        {
            Label = label;
            OTPAddress = otpAddress;
            RAMAddress = ramAddress;
            Data = data;
            RAMData = ramData;
        }

        // Accessors
        [System.ComponentModel.DisplayName("OTP addr.")]
        public UInt16 OTPAddress { get; private set; }

        public UInt16 RAMAddress { get; private set; }

        /// <summary>
        /// 0xffff is the constructor's default and marks an entry that has no RAM address.
        /// </summary>
        public bool IsRAMAddressValid { get { return !RAMAddress.Equals(0xffff); } }

        public Byte Data
        {
            get { return _data; }
            set { ChangeProperty(ref _data, value); }
        }
        public byte RAMData
        {
            get { return _ramdata; }
            set { ChangeProperty(ref _ramdata, value); }
        }

        // Methods
        public override String ToString() { return Label + " - OTP:0x" + OTPAddress.ToString("X4") + " - Data:0x" + Data.ToString("X4"); }
        public MemoryEntry Copy()
        {
            // Builds a new entry from the same five values, so later changes to the copy's bytes
            // leave this entry unchanged.
            return new MemoryEntry(Label, OTPAddress, RAMAddress, Data, RAMData);
        }
    }
}
