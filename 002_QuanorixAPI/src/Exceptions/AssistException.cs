/*
 * Exceptions for the Assist layer: a base AssistException built from either free text or an
 * ErrorMessage value, and subclasses that fix or format their message for particular failures.
 * Catching AssistException covers every type here, and catching AddressingException also covers
 * InvalidConfigurationLocationException.
 */
using System;
using galverex.Extensions;
using Quanorix.API.Communication;

namespace Quanorix.API.Exceptions
{
    public class AssistException : Exception
    {
        public AssistException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// The message is the text that ToDescriptionString returns for the given ErrorMessage
        /// value.
        /// </summary>
        public AssistException(ErrorMessage msg)
            : base(msg.ToDescriptionString())
        {

        }
    }

    public class AssistNoCumminicatorException : AssistException
    {
        /// <summary>
        /// Always carries the NO_COMMUNICATOR error text and takes no arguments.
        /// </summary>
        public AssistNoCumminicatorException():base(ErrorMessage.NO_COMMUNICATOR)
        {

        }
    }


    public class AssistEncoderSupplyException : AssistException
    {
        public AssistEncoderSupplyException(string msg) : base(msg)
        {
        }
    }

    public class AssistCommunicationException : AssistException
    {
        public AssistCommunicationException(string msg) : base(msg)
        {
        }

        public AssistCommunicationException(ErrorMessage err):base(err)
        {
            
        }
    }

    public class NotConnectedException : AssistException
    {
        /// <summary>
        /// Always carries the NOT_CONNECTED error text.
        /// </summary>
        public NotConnectedException() : base(ErrorMessage.NOT_CONNECTED)
        {
        }
    }

    public class ZeroLengthAnswerException : AssistException
    {
        /// <summary>
        /// The message reports how many bytes were discarded, using the array's length, so the
        /// array must not be null or construction itself throws NullReferenceException.
        /// </summary>
        public ZeroLengthAnswerException(byte[] recieved) :base(String.Format("ZeroLengthAnswer received. Discarded {0} bytes. Please check the connections between the encoder and the Assist board.",recieved.Length))
        {
        }
    }

    public class InvalidAnswerException : AssistException
    {
        /// <summary>
        /// Both codes print as at least four upper-case hex digits: an expected 0x2A prints "002A",
        /// and a negative received value such as -1 prints as its two's-complement form "FFFF".
        /// </summary>
        public InvalidAnswerException(ushort expected, short recieved) : base("Expected Confirmation: " + expected.ToString("X4") + ", received confirmation: " + recieved.ToString("X4") + ")")
        {
        }
    }

    public class NoAnswerException : AssistException
    {
        public NoAnswerException(ushort expected, short recieved) : base("No answer received for command.")
        {
        }
    }

    public class AddressingException : AssistException
    {

        public AddressingException(string msg) : base(msg)
        {

        }
    }

    public class InvalidConfigurationLocationException : AddressingException
    {
        public InvalidConfigurationLocationException(string msg):base(msg)
        {

        }

    }

    public class EncoderTypeNotSupportedException : AssistException
    {
        public EncoderTypeNotSupportedException(string msg) : base(msg)
        {

        }
    }

    public class InvalidConfigurationException : AssistException
    {
        public InvalidConfigurationException(string msg) : base(msg)
        {

        }
    }

    public class OTPMemoryHasAlreadyBeenWrittenException : AssistException
    {
        public OTPMemoryHasAlreadyBeenWrittenException(string msg) : base(msg)
        {

        }
    }

    public class OTPMemoryWriteFailedException : AssistException
    {
        public OTPMemoryWriteFailedException(string msg) : base(msg)
        {

        }
    }
}
