/*
 * Identifies a product by package, the type byte of each chip, a chip version code and IO control
 * bytes. The chip 2 fields count in equality only when Chip2Existant is set. The helper properties
 * decode bit fields of Chip1 and Chip2.
 */
using galverex.Serialization.ParameterNodes;

namespace Quanorix.API.Product
{
    [ParameterNode(true, true, ParameterNode.Version.Version2)]
    public class ProductCode : IParameterNodeSerializable
    {
        private ProductCode()
        {
        }
        /// <summary>
        /// The defaults describe a single-chip code; the two-chip form passes chip2existant as true
        /// along with the chip 2 type and IO control byte.
        /// </summary>
        public ProductCode(ushort package, byte chip1, byte chipVersionCode = 0, byte ioConfigCtrl1 = 0, bool chip2existant = false, byte chip2 = 0, byte ioConfigCtrl2 = 0)
        {
            Package = package;
            Chip1 = chip1;
            Chip2 = chip2;
            ChipVersionCode = chipVersionCode;
            IOConfigCtrl1 = ioConfigCtrl1;
            IOConfigCtrl2 = ioConfigCtrl2;
            Chip2Existant = chip2existant;
        }
        [ParameterNodeProperty(IgnoreReadingNonExistant=true)]
        public ushort Package { get; private set; }
        [ParameterNodeProperty(IgnoreReadingNonExistant = true)]
        public byte Chip1 { get; private set; }
        [ParameterNodeProperty(IgnoreReadingNonExistant = true)]
        public bool Chip2Existant { get; private set; }
        [ParameterNodeProperty(IgnoreReadingNonExistant = true)]
        public byte Chip2 { get; private set; }
        [ParameterNodeProperty(IgnoreReadingNonExistant = true)]
        public byte ChipVersionCode { get; private set; }
        [ParameterNodeProperty(IgnoreReadingNonExistant = true)]
        public byte IOConfigCtrl1 { get; private set; }
        [ParameterNodeProperty(IgnoreReadingNonExistant = true)]
        public byte IOConfigCtrl2 { get; private set; }

        public override bool Equals(object obj)
        {
            if (obj is ProductCode)
            {
                ProductCode tmp = obj as ProductCode;
                // This instance's flag decides: with chip 2, its type and IO control byte are
                // compared too, while the other code's Chip2Existant flag is not compared itself.
                if (Chip2Existant)
                    return tmp.Package == Package && tmp.Chip1 == Chip1 && tmp.IOConfigCtrl1 == IOConfigCtrl1 &&
                        tmp.ChipVersionCode == ChipVersionCode && tmp.Chip2 == Chip2 && tmp.IOConfigCtrl2 == IOConfigCtrl2;
                else
                    return tmp.Package == Package && tmp.Chip1 == Chip1 && tmp.ChipVersionCode == ChipVersionCode && tmp.IOConfigCtrl1 == IOConfigCtrl1;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The chip-2 fields are left out too, as codes equal without chip 2 may differ there.
            return Package.GetHashCode() ^ Chip1.GetHashCode() ^ IOConfigCtrl1.GetHashCode();
        }

        public ParameterNode GetConfig()
        {
            return null;
        }

        public void SetConfig(ParameterNode node)
        {
        }

        public int GetDefaultActiveChipIndex()
        {
            if (!Chip2Existant)
                return 0;
            // Only one case picks index 1: chip 2 present, Chip1 bits 2-4 equal to 4 and Chip2's
            // equal to 8, e.g. Chip1 = 0x05 and Chip2 = 0x09; every other case returns 0.
            if ((Chip1 & 0x1C) == 4 && (Chip2 & 0x1C) == 8)
                return 1;
            else if ((Chip1 & 0x1C) == 8)
            {
                if ((Chip2 & 0x1C) == 4)
                    return 0;
                else
                    return 0;
            }
            else
                return 0;
        }

        public bool IsITSensor
        {
            // True for the 4/8 pair in either order, so Chip1 = 0x08 with Chip2 = 0x04 counts,
            // although GetDefaultActiveChipIndex returns 0 for it.
            get { return Chip2Existant && ((Chip1 & 0x1C) == 4 && (Chip2 & 0x1C) == 8 || (Chip1 & 0x1C) == 8 && (Chip2 & 0x1C) == 4); }
        }

        public bool IsAbsoluteSensor
        {
            // Bits 2-4 of Chip1 masked to 12 or 16; Chip2 is not consulted.
            get { return (Chip1 & 0x1C) == 16 || (Chip1 & 0x1C) == 12; }
        }

        public byte EncTypeChipNumber
        {
            // Low two bits of Chip1, so always 0 to 3.
            get { return (byte)(Chip1 & 0x03); }
        }

        public bool LeadIs0
        {
            // True when the top bit of Chip1, 0x80, is set.
            get { return (Chip1 & 0x80) == 0x80; }
        }
    }
}
