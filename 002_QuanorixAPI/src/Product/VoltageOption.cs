/*
 * A supply voltage option that maps its code byte to a voltage and compares equal to any
 * configuration option with the same code, option and description.
 */
using System;
using galverex.Serialization.ParameterNodes;
using Quanorix.API.Definitions;

namespace Quanorix.API.Product
{
    [ParameterNode(true, true, ParameterNode.Version.Version2)]
    public class VoltageOption : ConfigurationOption
    {
        enum CodeEnum {V3V3_AND_V5 = 0xFF, V3V3 = 0x33, V5 = 0x50}
        [ParameterNodeProperty]
        public double Voltage { get; private set; }
        private VoltageOption()
        { }
        public VoltageOption(byte code, byte option)
            : base(code, option)
        {
            // 0x33 gives 3.3, while 0x50 and 0xFF both give 5.0; any other code leaves Voltage at
            // 0.
            switch ((CodeEnum) code)
            {
                case CodeEnum.V3V3: 
                    Voltage = 3.3; 
                    break;
                case CodeEnum.V5: 
                    Voltage = 5.0; 
                    break;
                case CodeEnum.V3V3_AND_V5: 
                    Voltage = 5.0; 
                    break;
            }
        }

        public override string ToString()
        {
            // Option as a whole number, then a dash and the description.
            return Option.ToString("0") + " - " + Description;
        }

        public override bool Equals(object obj)
        {
            if (obj is ConfigurationOption)
            {
                ConfigurationOption tmp = obj as ConfigurationOption;
                return tmp.Option == Option && tmp.Code == Code && tmp.Description == Description;
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Code alone is enough for the hash, because equal options always share Code.
            return Code.GetHashCode();
        }
    }
}
