/*
 * Result of a command that returns no data, holding only the base status, message and error code.
 * It can be built as a success or from text, an exception or an ErrorMessage.
 */
using Quanorix.API.Communication;

namespace Quanorix.API.Results
{
    public class CommandResult : BaseResult
    {
        public CommandResult()
        { }
        public CommandResult(string message) : base(message)
        { }
        public CommandResult(System.Exception ex) : base(ex)
        { }
        public CommandResult(ErrorMessage errorMessage) : base(errorMessage)
        { }
    }
}
