/*
 * Holds an encoder serial number as three 16-bit words. Six bytes are read high byte first, and
 * ToArray gives them back in the same order. Equality and hashing depend only on the three words.
 */
using Quanorix.API.Definitions;
using System;
using System.Linq;
using galverex.Serialization.ParameterNodes;

namespace Quanorix.API.Hardware
{
    [ParameterNode]
    public class SerialNumber : EncoderConfigurationBase
    {
        ushort _sn1, _sn2, _sn3;

        SerialNumber()
        { }

        public SerialNumber(ConfigurationLocation loc) : base(loc) { }

        [ParameterNodeProperty]
        public ushort SN1 { get { return _sn1; } set { ChangeProperty(ref _sn1, value); } }

        [ParameterNodeProperty]
        public ushort SN2 { get { return _sn2; } set { ChangeProperty(ref _sn2, value); } }

        [ParameterNodeProperty]
        public ushort SN3 { get { return _sn3; } set { ChangeProperty(ref _sn3, value); } }

        /// <summary>
        /// These flags are plain properties. They are neither marked for serialisation nor copied
        /// by CopyFrom.
        /// </summary>
        public bool CanWriteSN1 { get; set; }
        public bool CanWriteSN2 { get; set; }
        public bool CanWriteSN3 { get; set; }

        public SerialNumber(ConfigurationLocation loc, byte[] OTPdata) : base(loc)
        {
            // Each pair of bytes forms one word, high byte first. For example, 0x12, 0x34 gives
            // SN1 = 0x1234.
            if(OTPdata.Length == 6)
            {
                ushort tempVal = OTPdata[0];
                tempVal <<= 8;
                tempVal += OTPdata[1];
                SN1 = tempVal;
                tempVal = OTPdata[2];
                tempVal <<= 8;
                tempVal += OTPdata[3];
                SN2 = tempVal;
                tempVal = OTPdata[4];
                tempVal <<= 8;
                tempVal += OTPdata[5];
                SN3 = tempVal;
            }
            else
            {
                // Any length other than six throws.
                throw new Exception($"Invalid data length. Cannot parse serial number from data.");
            }
        }

        public override void CopyFrom(EncoderConfigurationBase src)
        {
            var temp = src as SerialNumber;
            if(temp != null)
            {
                SN1 = temp.SN1;
                SN2 = temp.SN2;
                SN3 = temp.SN3;
            }
        }

        public byte[] ToArray()
        {
            // This reverses the byte constructor, so the bytes it returns rebuild an equal
            // SerialNumber.
            return new byte[] { (byte)(SN1 >> 8), (byte)(SN1), (byte)(SN2 >> 8), (byte)(SN2), (byte)(SN3 >> 8), (byte)(SN3) };
        }

        public override bool Equals(object obj)
        {
            var temp = obj as SerialNumber;
            // Only the three words are compared. The location and the CanWrite flags are ignored.
            return temp != null && (temp.SN1 == this.SN1 && temp.SN2 == this.SN2 && temp.SN3 == this.SN3);
        }

        public override int GetHashCode()
        {
            // The word hashes are summed, so objects that are equal get equal hashes.
            int hash = 0;
            hash += SN1.GetHashCode();
            hash += SN2.GetHashCode();
            hash += SN3.GetHashCode();
            return hash;
        }

        public override void SetConfig(ParameterNode node) { }

        public override ParameterNode GetConfig()
        {
            // Products does not need to serialize
            return null;
        }
    }
}
