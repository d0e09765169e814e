using System.ComponentModel;

namespace Quanorix.API.Communication
{
    /*Use bit values as error number to provide a simple error message evaluation.*/
    public enum ErrorMessage
    {
        /*Error number 0 must be equal to false in a boolean logic*/
        [Description("Communication port is not connected")]
        NOT_CONNECTED = 0x01,

        [Description("Received null data. Please check the connection")]
        NO_DATA = 0x02,

        [Description("No communication interface defined.")]
        NO_COMMUNICATOR = 0x04,

        [Description("Invalid Value")]
        INVALID_VALUE = 0x08,

        /// <summary>
        /// EXCEPTION has a placeholder description, so callers should show the exception text
        /// itself.
        /// </summary>
        [Description("No Description")]
        EXCEPTION = 0x10,

        [Description("Custom Error Message")]
        CUSTOM = 0x20
    }
}
