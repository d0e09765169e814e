/*
 * Extends CounterResult with a second AB count and a second index count, held as reference values
 * beside the base counters.
 */
using Quanorix.API.Communication;

namespace Quanorix.API.Results
{
    public class CounterRefResult : CounterResult
    {
        public CounterRefResult()
        { }
        public CounterRefResult(System.Exception ex) : base(ex)
        { }
        public CounterRefResult(string message) : base(message)
        { }
        public CounterRefResult(ErrorMessage errorMessage) : base(errorMessage)
        { }

        public int ABCounterRef { get; set; }

        public short IndexCounterRef { get; set; }
    }
}
