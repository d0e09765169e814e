/*
 * Holds one measured value together with its limit, unit, chip number and the protocol ID of the
 * run. Value starts as NaN so Test.Execute can skip results that were never set. IsOK checks
 * inclusive bounds and is false without a limit or for NaN, because comparisons with NaN are
 * false. MemoryData keeps raw register bytes by address.
 */
namespace Quanorix.API.Test
{
    using System.Collections.Generic;

    public class TestResult
    {
        public TestResult(string testResultName, int protocolID, Limit lim, int chipNbrInDevice)
        {
            TestName = testResultName;
            Limits = lim;
            Unit = lim?.Unit ?? string.Empty;
            ProtocolID = protocolID;
            ChipNbrInDevice = chipNbrInDevice;
        }

        public string TestName { get; private set; }

        public int ProtocolID { get; private set; }

        public Limit Limits { get; private set; }

        public string Unit { get; private set; }

        public int ChipNbrInDevice { get; private set; }

        public double Value { get; set; } = double.NaN;

        public bool IsOK
        {
            get { return Limits != null && (Value <= Limits.Maximum && Value >= Limits.Minimum); }
        }

        public Dictionary<ushort, byte> MemoryData { get; private set; } = new Dictionary<ushort, byte>();
        public List<byte> Data { get; private set; } = new List<byte>();
    }
}
