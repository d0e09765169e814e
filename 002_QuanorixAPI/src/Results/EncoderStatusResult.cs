/*
 * Adds the detected product code and encoder type to a supply result; both can be set only from
 * inside the assembly.
 */
using Quanorix.API.Definitions;
using Quanorix.API.Product;

namespace Quanorix.API.Results
{
    public class EncoderStatusResult : SupplyResult
    {
        public ProductCode Code { get; internal set; }

        public string EncoderType { get; internal set; }

        public EncoderStatusResult()
        { }
    }
}
