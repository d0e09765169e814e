/*
 * Reads identification registers from the interface board, but only once every earlier test in the
 * protocol has stayed within limits. It records one TestResult per name and builds a
 * DeviceChipWaferData from the chip coordinates, the wafer id and the lot string. execSpezialized
 * walks AvailableTestResultNames in order, and each name selects the addresses read through the
 * InterfaceBoard singleton; raw bytes also go into MemoryData. If an earlier result failed, the
 * protocol is marked LimitsNotMet and a TestException is thrown for Test.Execute to catch.
 */
namespace Quanorix.API.Test
{
    using System;
    using Quanorix.API.Definitions;
    using Quanorix.API.Hardware;
    using Quanorix.API.Product;
    using Quanorix.API.Results;
    using System.Text;

    public class CommunicationTest : Test
    {
        /// <summary>
        /// Set to an empty instance before the reads and replaced only after all of them finish, so
        /// a read that throws midway leaves the empty instance here.
        /// </summary>
        public DeviceChipWaferData DIDataResult { get; private set; }

        private const string TEST_NAME_VERSION = "COM_Version";
        private const string TEST_NAME_CHIPX = "COM_ChipX";
        private const string TEST_NAME_CHIPY = "COM_ChipY";
        private const string TEST_NAME_WAFERID = "COM_WaferID";
        private const string TEST_NAME_TSMC = "COM_TSMC";

        public CommunicationTest()
            : base("Communication")
        {
            // The order here is the order of the register reads. Each name also needs an entry in
            // Limits, because the dictionary indexer in execSpezialized throws
            // KeyNotFoundException for a missing key.
            AvailableTestResultNames = new string[] { TEST_NAME_VERSION, TEST_NAME_CHIPX, TEST_NAME_CHIPY, TEST_NAME_WAFERID, TEST_NAME_TSMC };
        }

        protected override void execSpezialized(TestProtocol protocol)
        {
            if (protocol.AllInLimits)
            {
                DIDataResult = new DeviceChipWaferData();

                byte chipx = 0;
                byte chipy = 0;
                ushort wid = 0;
                string tsmc = string.Empty;

                foreach (var rname in AvailableTestResultNames)
                {
                    TestResult results = null;
                    if (protocol != null)
                    {
                        // A fresh TestResult per name keeps each MemoryData.Add free of duplicate
                        // addresses within one run.
                        results = new TestResult(rname, protocol.ID, Limits[rname], ChipCondition);
                    }

                    switch (rname)
                    {
                        case TEST_NAME_VERSION:
                            // The result normally holds the GetVersion value. It is overwritten
                            // with the revision register when that byte differs from the code of
                            // the active product's chip version, so a mismatch reaches the limit
                            // check as a different value.
                            ReadParameterResult res1 = InterfaceBoard.Instance.GetVersion();
                            if (results != null) results.Value = res1.Value;
                            ReadParameterResult associatedresult = InterfaceBoard.Instance.Read(ADDR_CINDY_REVISION);
                            if (results != null && (byte)associatedresult.Value != GlobalDefinitions.ChipVersionCode(EncoderManager.Instance.ActiveProduct.ChipVersion))
                            {
                                results.Value = associatedresult.Value;
                            }
                            break;
                        case TEST_NAME_CHIPX:
                            ReadParameterResult res2 = InterfaceBoard.Instance.Read(ADDR_CHIPX);
                            if (results != null)
                                results.MemoryData.Add(ADDR_CHIPX, (byte)res2.Value);
                            chipx = (byte)res2.Value;
                            if (results != null) results.Value = res2.Value;
                            break;
                        case TEST_NAME_CHIPY:
                            ReadParameterResult res3 = InterfaceBoard.Instance.Read(ADDR_CHIPY);
                            if (results != null)
                                results.MemoryData.Add(ADDR_CHIPY, (byte)res3.Value);
                            if (results != null)
                                results.Value = res3.Value;
                            chipy = (byte)res3.Value;
                            break;
                        case TEST_NAME_WAFERID:
                            ReadParameterResult res4 = InterfaceBoard.Instance.Read(ADDR_WAFER_ID);
                            if (results != null)
                                results.MemoryData.Add(ADDR_WAFER_ID, (byte)res4.Value);
                            // wid keeps the full 16-bit value, while MemoryData stores only the
                            // low byte through the cast; for example, 0x0123 is stored as 0x23.
                            wid = res4.Value;
                            if (results != null) results.Value = wid;
                            break;
                        case TEST_NAME_TSMC:
                            // The six addresses are read in array order, and each byte is appended
                            // as one ASCII character, so the lot string is six characters long.
                            // Bytes above 127 decode as '?'. The result value is just a marker of
                            // 1.
                            ushort[] tsaddr = ADDR_TSMC_LOT_ID;
                            for (int i = 0; i < tsaddr.Length; i++)
                            {
                                ushort tsa = tsaddr[i];
                                ReadParameterResult res5 = InterfaceBoard.Instance.Read(tsa);
                                if (results != null) 
                                    results.MemoryData.Add(tsa, (byte)res5.Value);
                                tsmc += Encoding.ASCII.GetString(new byte[]{(byte) res5.Value });
                                if (results != null) results.Value = 1d;
                            }
                            break;
                    }

                    // No name in this list equals BLOCK_KEY, so every result is added; Results.Add
                    // relies on Execute having cleared the dictionary first.
                    if (!rname.Equals(BLOCK_KEY) && results != null)
                        Results.Add(rname, results);
                }
                // Replaces the placeholder with the values collected by the loop.
                DIDataResult = new DeviceChipWaferData(-1, ChipCondition, tsmc, wid, chipx, chipy);
            }
            else
            {
                // Abort is set before the throw so that Test.Execute's catch sees LimitsNotMet and
                // does not set HasThrownException.
                protocol.Abort = TestAbortReasonEnum.LimitsNotMet;
                throw new TestException("Aborting test as not all previous tests have been within limits.");
            }
        }

        public override string GetConditionString()
        {
            // For example, ChipCondition 2 gives "@ENC2", and the test Name becomes
            // "Communication@ENC2"; 0 (all chips) and the default -1 add nothing.
            if (ChipCondition > 0)
            {
                return string.Format("@ENC{0}", ChipCondition);
            }
            else
            {
                return string.Empty;
            }
        }

        private static readonly ushort[] ADDR_TSMC_LOT_ID = new ushort[]{ 0x3E1, 0x3E2, 0x3E3, 0x3E4, 0x3E5, 0x3E6 };  // 993-998
        private const ushort ADDR_CINDY_REVISION = 122;  // PBA revision code: here only to check compatibility!!
        private const ushort ADDR_CHIPX = 1022;
        private const ushort ADDR_CHIPY = 1023;
        private const ushort ADDR_WAFER_ID = 0x0222; // 546 
    }
}
