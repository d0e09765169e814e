/*
 * An encoder orientation option whose Description comes from the OrientationOptionEnum member
 * matching the option byte.
 */
using System;
using galverex.Serialization.ParameterNodes;
using Quanorix.API.Definitions;

namespace Quanorix.API.Product
{
    /// <summary>
    /// Representation of encoder orientation option
    /// </summary>
    [ParameterNode(true, true, ParameterNode.Version.V2)]
    public class OrientationOption : ConfigurationOption
    {
        /// <summary>
        /// Leaves Description unset.
        /// </summary>
        public OrientationOption() { }
        public OrientationOption(byte code, byte option) : base(code, option)
        {
            Description = ((OrientationOptionEnum)option).GetDescription();
        }
    }
}
