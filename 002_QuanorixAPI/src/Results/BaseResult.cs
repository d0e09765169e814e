/*
 * Common outcome record for device operations, with a creation timestamp, a message, a status and
 * a numeric error code. The protected constructors turn text, an ErrorMessage value or an
 * exception into a failed or exception result. The public constructor leaves Status and ErrorCode
 * at their defaults and Message empty.
 */
using System;
using System.ComponentModel;
using galverex.Extensions;
using Quanorix.API.Communication;
using Quanorix.API.Definitions;

namespace Quanorix.API.Results
{
    public class BaseResult
    {
        [Browsable(false)]
        public DateTime TimeStamp { get; set; } = DateTime.Now;

        public string Message { get; set; } = String.Empty;

        public BaseResult()
        {
        }

        protected BaseResult(string message)
        {
            Message = message;
            // Free text has no enumerated error, so it is reported under CUSTOM.
            ErrorCode = (int)ErrorMessage.CUSTOM;
            Status = ResultStatus.Failed;
        }

        protected BaseResult(ErrorMessage error)
        {
            // The message is the enum value's description string, and ErrorCode keeps its numeric
            // value.
            Message = error.ToDescriptionString();
            ErrorCode = (int)error;
            Status = ResultStatus.Failed;
        }

        protected BaseResult(Exception ex)
        {
            Exception = ex;
            Status = ResultStatus.Exception;
            ErrorCode = (int)ErrorMessage.EXCEPTION;
            Message = ex.Message;
        }


        public ResultStatus Status { get; set; }

        public Exception Exception { get; set; }

        public int ErrorCode { get; set; }
    }
}
