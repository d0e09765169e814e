/*
 * Result holding one encoder position as a signed 32-bit integer, next to the status and message
 * from BaseResult.
 */
using Quanorix.API.Communication;

namespace Quanorix.API.Results
{
    public class EncoderPositionResult : BaseResult
    {
        public EncoderPositionResult()
        { }
        public EncoderPositionResult(string message) : base(message)
        { }
        public EncoderPositionResult(System.Exception ex) : base(ex)
        { }
        public EncoderPositionResult(ErrorMessage errorMessage) : base(errorMessage)
        { }

        public int EncoderPosition { get; set; }
    }
}
