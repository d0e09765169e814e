/*
 * Result carrying an AB counter as a 32-bit value and an index counter as a 16-bit value, with the
 * failure constructors of BaseResult.
 */
using Quanorix.API.Communication;

namespace Quanorix.API.Results
{
    public class CounterResult : BaseResult
    {
        public CounterResult()
        { }
        public CounterResult(System.Exception ex) : base(ex)
        { }
        public CounterResult(string message) : base(message)
        { }
        public CounterResult(ErrorMessage errorMessage) : base(errorMessage)
        { }

        public int ABCounter { get; set; }

        public short IndexCounter { get; set; }
    }
}
