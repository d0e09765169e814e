/*
 * A resolution configuration option whose Option value yields counts per period and an index pulse
 * multiplier, with its display text coming from the assigned Target when there is one.
 */
using System;
using galverex.Serialization.ParameterNodes;
using Quanorix.API.Definitions;

namespace Quanorix.API.Product
{
    [ParameterNode(true, true, ParameterNode.Version.Version2)]
    public class ResolutionOption : ConfigurationOption
    {
        ChipVersion _chipVersion;
        [ParameterNodeProperty]
        public short MaxBB { get; private set; }
        public Target Target { get; set; }

        public int CPP
        {
            get 
            {
                // Option 5 gives 2^3 = 8; options 0 to 2 all give 1.
                if (Option > 2)
                    return (int)Math.Pow(2, Option - 2);
                else
                    return 1;
            }
        }
        public int IndexPulses
        {
            get
            {
                // Depends on the ChipVersion enum order: only versions below KM1 scale, so Option
                // 12 gives 4 there, and all others give 1.
                if (Option > 10 && _chipVersion < ChipVersion.KM1)
                    return (int)Math.Pow(2, Option - 10);
                else
                    return 1;
            }
        }
        private ResolutionOption()
        { }
        public ResolutionOption(byte code, byte option, short maxBB, ChipVersion chipVersion)
            : base(code, option)
        {
            this.MaxBB = maxBB;
            _chipVersion = chipVersion;
        }
        public override string ToString()
        {
            if (Target == null) //set by chip and provided to UI to show target specific string.
                return base.ToString();
            return Target.GetResolutionString(this.Option);
        }
    }
}
