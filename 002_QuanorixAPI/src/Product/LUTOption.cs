/*
 * Defines LUT choices as configuration options that outside code can obtain only through the
 * static properties. Each property builds a new instance on every read, so compare them with == or
 * Equals rather than by reference.
 */
using System;
using galverex.Serialization.ParameterNodes;

namespace Quanorix.API.Product
{
    [ParameterNode(true, true, ParameterNode.Version.CURRENT)]
    public class LUTOption : ConfigurationOption
    {
        LUTOption() { }
        internal LUTOption(byte code, byte option) : base(code, option) { }
        /// <summary>
        /// Uses the code as the option number too, so Undefined is (0xff, 0xff) and is not equal to
        /// Zero, which is (0xff, 0).
        /// </summary>
        internal LUTOption(byte code) : base(code, code) { }

        /// <summary>
        /// Zero is the only property built with the two-argument constructor, so its option differs
        /// from its code.
        /// </summary>
        public static LUTOption Zero { get { return new LUTOption(0xff,0); } }
        public static LUTOption AccordingScaleAG300 { get { return new LUTOption(1); } }
        public static LUTOption AccordingScaleAG100 { get { return new LUTOption(2); } }
        public static LUTOption AccordingScaleAG500 { get { return new LUTOption(3); } }
        public static LUTOption AccordingScaleRot180AG300 { get { return new LUTOption(4); } }
        public static LUTOption AccordingScaleRot180AG100 { get { return new LUTOption(5); } }
        public static LUTOption AccordingScaleRot180AG500 { get { return new LUTOption(6); } }
        public static LUTOption Default { get { return new LUTOption(9); } }
        public static LUTOption Custom { get { return new LUTOption(8); } }
        public static LUTOption Undefined { get { return new LUTOption(0xff); } }
    }
}
