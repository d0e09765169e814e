/*
 * Result of reading one parameter: the 16-bit address that was read and the 16-bit value returned,
 * or the failure details from BaseResult.
 */
using Quanorix.API.Communication;

namespace Quanorix.API.Results
{
    public class ReadParameterResult : BaseResult
    {
        public ReadParameterResult()
        { }
        public ReadParameterResult(string message) : base(message)
        { }
        public ReadParameterResult(System.Exception ex) : base(ex)
        { }
        public ReadParameterResult(ErrorMessage errorMessage) : base(errorMessage)
        { }

        public ushort Address { get; set; }

        public ushort Value { get; set; }
    }
}
