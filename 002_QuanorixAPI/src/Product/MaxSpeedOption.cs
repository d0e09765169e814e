using System;
using galverex.Serialization.ParameterNodes;

namespace Quanorix.API.Product
{
    [ParameterNode(true, true, ParameterNode.Version.CURRENT)]
    public class MaxSpeedOption : ConfigurationOption
    {
        public MaxSpeedOption() { }

        public MaxSpeedOption(byte code, byte option, double maxFreq, byte maxCC) : base(code, option)
        {
            MaxFreqency = maxFreq;
            MaxCC = maxCC;
        }

        [ParameterNodeProperty]
        public double MaxFreqency { get; set; }

        [ParameterNodeProperty]
        public byte MaxCC { get; set; }

        /// <summary>
        /// When Target is set, ToString shows the computed speed.
        /// </summary>
        public Target Target { get; set; }

        /// <summary>
        /// Returns a string that represents the current object. This is handled differently if the
        /// Target Property is set or not set. If not set, the option's default string is returned.
        /// If Target is set, then the speed will be calculated and returned.
        /// </summary>
        public override string ToString()
        {
            return (Target == null) ? base.ToString() : Target.GetMaxSpeedString(Option, MaxFreqency);
        }
    }
}
