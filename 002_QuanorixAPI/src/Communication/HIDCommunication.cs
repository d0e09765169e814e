using System;

namespace Quanorix.API.Communication
{
    /// <summary>
    /// OTP addresses of the encoder link and the event data of its triggered measurement points.
    /// </summary>
    public static class HIDCommunication
    {
        /// <summary>
        /// Length of the OTP LUT in bytes: 256 entries of 12 bits.
        /// </summary>
        public const ushort ADDR_OTP_LUT_LENGTH = 384;
        /// <summary>
        /// IO configuration control registers; a C2 value of 0xFF means C1 applies.
        /// </summary>
        public const ushort ADDR_OTP_C1_IOCONFIGCTRL = 531;
        public const ushort ADDR_OTP_C2_IOCONFIGCTRL = 532;

        /// <summary>
        /// One triggered point: (encoder count, reference count, flag), flag 6 at an index and
        /// 1 for a start in negative direction.
        /// </summary>
        public class TriggeredMeasurementPointReceivedEventArgs : EventArgs
        {
            public TriggeredMeasurementPointReceivedEventArgs(Tuple<int, int, int> value)
            {
                Value = value;
            }

            public Tuple<int, int, int> Value { get; private set; }
        }
    }
}
