/*
 * Holds one lookup-table word: an address and a raw 12-bit two's-complement value. The value is
 * also exposed as a signed number and as an angle. DecValue sign-extends the raw word on reading,
 * and clamps and masks on writing. Angle scales DecValue by a fixed factor in both directions.
 */
using galverex.Serialization.ParameterNodes;
using Quanorix.API.Definitions;
using Quanorix.API.Product;
using System;

namespace Quanorix.API.Hardware
{
    [ParameterNode]
	public class LUTEntry : IParameterNodeSerializable
	{
        const float DECIMAL_TO_ANGLE_CONVERSION_FACTOR = 0.021972656f;
        [ParameterNodeProperty]
		public ushort Address { get; private set; }

        [ParameterNodeProperty]
        public ushort HexValue { get; set; }

        public short DecValue
        {
            get
            {
                short decVal = (short)HexValue;
                // Bit 0x800 is the sign bit. For example, 0xFFF becomes 0xFFFF, which is -1.
                if ((0x800 & HexValue) != 0)
                {
                    decVal = (short)(decVal | 0xF000);
                }
                return decVal;
            }
            set
            {
                // Values above 2047 are clamped to 2047. Values below -2048 are stored as 0x800,
                // which reads back as -2048.
                if (value > 2047)
                {
                    HexValue = 2047;
                }
                else if (value < -2048)
                {
                    HexValue = 2048;
                }
                else
                {
                    HexValue = (ushort)(value & 0xFFF);
                }
            }
        }

        public float Angle
        {
            get { return DECIMAL_TO_ANGLE_CONVERSION_FACTOR * this.DecValue; }
            // The angle is divided by the factor and rounded. For example, 1.0 gives about 45.51,
            // which is stored as 46.
            set { this.DecValue = (short)Math.Round(value / DECIMAL_TO_ANGLE_CONVERSION_FACTOR); }
        }

        public LUTEntry(ushort address, ushort hexval)
		{
			this.Address = address;
            this.HexValue = hexval;
		}

        private LUTEntry()
        {}

        public void SetConfig(ParameterNode node){}

        public ParameterNode GetConfig()
        {
            // LUT Entry does not need to serialize
            return null;
        }
    }
}
