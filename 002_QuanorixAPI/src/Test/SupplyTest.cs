/*
 * Powers the device through a voltage-dependent series of startup stages and records the supply
 * voltage and current for each stage through the InterfaceBoard singleton. Voltage and Calibrated
 * are set from condition strings; they choose the stages in execSpezialized and form the suffix of
 * result names. Each performTest call maps its stage to two result names, drives the board, reads
 * the supply and stores both results in its finally block, with zeros when the stage failed. A
 * calibrated CT stage also stores VDD_CAL and IDD_CAL, and a later AP stage subtracts IDD_CAL from
 * its own current, so CT must run before AP.
 */
namespace Quanorix.API.Test
{
    using System.ComponentModel;
    using Quanorix.API.FileImport;
    using Quanorix.API.Definitions;
    using Quanorix.API.Results;
    using System;
    using Quanorix.API.Hardware;
    using System.Linq;
    using System.Collections.Generic;
    using System.Threading;

    public class SupplyTest : Test
    {
        /// <summary>
        /// V2 and V3 map to the LV results, CT5V and CT3V3 to the CT results, and AP5V and AP3V3 to
        /// the AP results.
        /// </summary>
        enum StartupConditionEnum
        {
            V3,
            V2,
            CT5V,
            CT3V3,
            AP5V,
            AP3V3
        }

        private VoltageEnum _voltage;
        private bool _calibrated;

        /// <summary>
        /// Holds the response of the stage that ran last; performTest clears it at its start.
        /// </summary>
        [Browsable(false)]
        public SupplyResult BoardResult { get; set; }

        [Category("Test")]
        public VoltageEnum Voltage
        {
            get { return _voltage; }
            set
            {
                ChangeProperty(ref _voltage, value, nameof(Voltage));
                // Name includes GetConditionString, which includes Voltage and Calibrated, so the
                // logger is rebuilt to keep its name in step.
                UpdateLoggerName();
            }
        }

        public bool Calibrated
        {
            get { return _calibrated; }
            private set
            {
                ChangeProperty(ref _calibrated, value, nameof(Calibrated));
                UpdateLoggerName();
            }
        }

        public SupplyTest() : base("Supply")
        {
            AvailableTestResultNames = new string[] { "VDD_LV", "IDD_LV", "VDD_CT", "IDD_CT", "VDD_AP", "IDD_AP", "VDD_CAL", "IDD_CAL", "dIDD_AP-CAL" };
        }

        public override string GetConditionString()
        {
            // Example: Voltage V5, Calibrated true and ChipCondition 2 give
            // "@V5,Calibrated=True,ENC2".
            string condString = string.Format("@{0}", Voltage);

            if (Calibrated)
            {
                condString += string.Format(",Calibrated={0}", Calibrated);
            }

            if (ChipCondition > 0)
            {
                condString += string.Format(",ENC{0}", ChipCondition);
            }

            return condString;
        }

        public override void SetConditions(string[] conditions)
        {
            // The base class handles "Chip=..." first. Here, entries without exactly one '=' and
            // unknown keys are ignored. An unparsable Voltage throws FileReaderException, while an
            // unparsable Calibrated is skipped silently.
            base.SetConditions(conditions);
            foreach (var cond in conditions)
            {
                string[] keyVal = cond.Split('=');

                if (keyVal.Length == 2)
                {
                    switch (keyVal[0])
                    {
                        case "Voltage":
                            if (Enum.TryParse(keyVal[1], out VoltageEnum result))
                            {
                                Voltage = result;
                            }
                            else
                            {
                                throw new FileReaderException("Invalid value for Voltage choice of SupplyTest.");
                            }

                            break;
                        case "Calibrated":
                            if (bool.TryParse(keyVal[1], out bool cr))
                            {
                                Calibrated = cr;
                            }

                            break;
                    }
                }
            }
        }

        protected override void execSpezialized(TestProtocol protocol)
        {
            // V5 runs the LV stage (V2 for an operator containing "assist", otherwise V3), then
            // CT5V, then AP5V only when Calibrated is set or the operator is "assist". V3V3 runs
            // V2, CT3V3 and an optional AP3V3. Any other Voltage runs no stage and adds no
            // results.
            switch (Voltage)
            {
                case VoltageEnum.V5:
                    // string.Contains compares case-sensitively, so an operator such as "Assist"
                    // takes the V3 path.
                    if (protocol.Operator.Contains("assist"))
                    {
                        performTest(StartupConditionEnum.V2, protocol);
                    }
                    else
                    {
                        performTest(StartupConditionEnum.V3, protocol);
                    } //Necessary for LP boards
                    performTest(StartupConditionEnum.CT5V, protocol);
                    if (Calibrated || protocol.Operator.Contains("assist"))
                    {
                        performTest(StartupConditionEnum.AP5V, protocol);
                    }
                    break;
                case VoltageEnum.V3V3:
                    performTest(StartupConditionEnum.V2, protocol);
                    performTest(StartupConditionEnum.CT3V3, protocol);
                    if (Calibrated || protocol.Operator.Contains("assist"))
                    {
                        performTest(StartupConditionEnum.AP3V3, protocol);
                    }
                    break;
            }
        }

        private void performTest(StartupConditionEnum condition, TestProtocol protocol)
        {
            // Cleared so that a stage whose board call throws cannot leave the previous stage's
            // response behind.
            BoardResult = null;

            string resNameVoltage = "";
            string resNameCurrent = "";
            double volt = 0;
            double curr = 0;

            // These names serve both as keys in Results and, with the condition suffix, as
            // TestName. For example, CT5V with Voltage V5 gives key "VDD_CT" and name "VDD_CT@V5".
            switch (condition)
            {
                case StartupConditionEnum.V2:
                case StartupConditionEnum.V3:
                    resNameVoltage = "VDD_LV";
                    resNameCurrent = "IDD_LV";
                    break;
                case StartupConditionEnum.CT3V3:
                case StartupConditionEnum.CT5V:
                    resNameVoltage = "VDD_CT";
                    resNameCurrent = "IDD_CT";
                    break;
                case StartupConditionEnum.AP5V:
                case StartupConditionEnum.AP3V3:
                    resNameVoltage = "VDD_AP";
                    resNameCurrent = "IDD_AP";
                    break;
            }

            try
            {
                switch (condition)
                {
                    case StartupConditionEnum.V2:
                        BoardResult = InterfaceBoard.Instance.Check2V();
                        break;
                    case StartupConditionEnum.V3:
                        BoardResult = InterfaceBoard.Instance.Check3V();
                        break;
                    case StartupConditionEnum.CT5V:
                        // Up to three attempts. Each one sets VDD, starts CT and, on success,
                        // reads the version of sensor 1 and of sensor 2 (for a single chip, the
                        // second version copies the first). The loop ends early only when both
                        // versions are among the three accepted codes. After three unaccepted
                        // attempts, BoardResult keeps the last response and processing continues.
                        for (int i = 0; i < 3; i++)
                        {
                            InterfaceBoard.Instance.SetVDDValue(5.0, true);
                            BoardResult = InterfaceBoard.Instance.StartCT();
                            if (BoardResult.Status == ResultStatus.Success)
                            {
                                InterfaceBoard.Instance.SetSensor(1);
                                ReadParameterResult chip1Version = InterfaceBoard.Instance.GetVersion();
                                ReadParameterResult chip2Version;

                                if (InterfaceBoard.Instance.IsTwinChip)
                                {
                                    InterfaceBoard.Instance.SetSensor(2);
                                    chip2Version = InterfaceBoard.Instance.GetVersion();
                                }
                                else
                                {
                                    chip2Version = chip1Version;
                                }
                                if ((chip1Version.Value == (ushort)ProductChipVersionEnum.CindyBlockA ||
                                     chip1Version.Value == (ushort)ProductChipVersionEnum.Cindy ||
                                     chip1Version.Value == (ushort)ProductChipVersionEnum.Zarax) &&
                                    (chip2Version.Value == (ushort)ProductChipVersionEnum.CindyBlockA ||
                                     chip2Version.Value == (ushort)ProductChipVersionEnum.Cindy ||
                                     chip2Version.Value == (ushort)ProductChipVersionEnum.Zarax))
                                    break;
                            }
                        }
                        break;
                    case StartupConditionEnum.AP5V:
                        InterfaceBoard.Instance.SetVDDValue(5.0, true);
                        BoardResult = InterfaceBoard.Instance.StartAP();
                        break;
                    case StartupConditionEnum.CT3V3:
                        // The same retry scheme as CT5V, at 3.3 V.
                        for (int i = 0; i < 3; i++)
                        {
                            InterfaceBoard.Instance.SetVDDValue(3.3, true);
                            BoardResult = InterfaceBoard.Instance.StartCT();
                            if (BoardResult.Status == ResultStatus.Success)
                            {
                                InterfaceBoard.Instance.SetSensor(1);
                                ReadParameterResult chip1Version = InterfaceBoard.Instance.GetVersion();
                                ReadParameterResult chip2Version;

                                if (InterfaceBoard.Instance.IsTwinChip)
                                {

                                    InterfaceBoard.Instance.SetSensor(2);
                                    chip2Version = InterfaceBoard.Instance.GetVersion();
                                }
                                else
                                {
                                    chip2Version = chip1Version;
                                }
                                if ((chip1Version.Value == (ushort)ProductChipVersionEnum.CindyBlockA ||
                                     chip1Version.Value == (ushort)ProductChipVersionEnum.Cindy ||
                                     chip1Version.Value == (ushort)ProductChipVersionEnum.Zarax) &&
                                    (chip2Version.Value == (ushort)ProductChipVersionEnum.CindyBlockA ||
                                     chip2Version.Value == (ushort)ProductChipVersionEnum.Cindy ||
                                     chip2Version.Value == (ushort)ProductChipVersionEnum.Zarax))
                                    break;
                            }
                        }
                        break;
                    case StartupConditionEnum.AP3V3:
                        InterfaceBoard.Instance.SetVDDValue(3.3, true);
                        // Waits 700 ms in total after setting 3.3 V before starting AP; the 5 V AP
                        // stage has no such wait.
                        Thread.Sleep(50 + 650);
                        BoardResult = InterfaceBoard.Instance.StartAP();
                        break;
                }

                // When the board call returned null or a status other than Success, volt and curr
                // stay 0, and the finally block records those zeros.
                if (BoardResult != null && BoardResult.Status == ResultStatus.Success)
                {
                    switch (condition)
                    {
                        case StartupConditionEnum.V2:
                        case StartupConditionEnum.V3:
                            volt = BoardResult.SupplyVoltage;
                            curr = BoardResult.SupplyCurrent;
                            break;
                        case StartupConditionEnum.CT5V:
                        case StartupConditionEnum.CT3V3:
                            volt = BoardResult.SupplyVoltage;
                            curr = BoardResult.SupplyCurrent;

                            // Calibration runs only when Calibrated and turbo mode are both set.
                            // Bit 7 of the IO register is cleared on each sensor (for example,
                            // 0xC3 & 0x7F = 0x43). For a twin chip, SwitchSensor is called twice
                            // so the originally active sensor is active again.
                            if (Calibrated && InterfaceBoard.Instance.IsTurboMode)
                            {
                                byte ioMode = (byte)InterfaceBoard.Instance.ReadParameter((ushort)AddressEnum.IO).Value;

                                ioMode &= 0x7F;
                                InterfaceBoard.Instance.WriteParameter((byte)AddressEnum.IO, ioMode);
                                if (InterfaceBoard.Instance.IsTwinChip)
                                {
                                    InterfaceBoard.Instance.SwitchSensor();

                                    ioMode = (byte)InterfaceBoard.Instance.ReadParameter((ushort)AddressEnum.IO).Value;
                                    ioMode = (byte)(ioMode & 0x7F);
                                    InterfaceBoard.Instance.WriteParameter((byte)AddressEnum.IO, ioMode);
                                    InterfaceBoard.Instance.SwitchSensor();
                                }
                                double calVolt = 0.0, calCurr = 0.0;
                                // After Calibrate, 100 ReadPower samples are taken and the
                                // smallest current is kept; for example, samples 12.1, 11.8 and
                                // 12.4 give 11.8. CT3V3 adds a 100 ms wait first. calVolt reuses
                                // the CT stage's voltage rather than a new reading.
                                try
                                {
                                    InterfaceBoard.Instance.Calibrate();
                                    if (condition == StartupConditionEnum.CT3V3)
                                    {
                                        Thread.Sleep(100);
                                    }

                                    var currents = new List<double>();

                                    for (int i = 0; i < 100; i++)
                                    {
                                        SupplyResult res = InterfaceBoard.Instance.ReadPower();
                                        currents.Add(res.SupplyCurrent);
                                    }

                                    calVolt = BoardResult.SupplyVoltage;
                                    calCurr = currents.Min();
                                }
                                catch
                                {
                                    // All exceptions are absorbed here, so a calibration failure
                                    // does not reach the outer catch or set HasThrownException;
                                    // VDD_CAL and IDD_CAL are then recorded as 0.
                                    _logger.Debug("VDD_CAL: Assist detected a supply voltage issue when sending the \"Calibrate\" command.", "USER");
                                }
                                finally
                                {
                                    string resNameV = "VDD_CAL";
                                    string resNameI = "IDD_CAL";

                                    // A missing limit gives a null Limit, which Execute logs as
                                    // "No limits specified" without failing the protocol.
                                    TestResult resVolt = new TestResult(resNameV + GetConditionString(), protocol.ID, Limits.ContainsKey(resNameV) ? Limits[resNameV] : null, ChipCondition);
                                    TestResult resCurr = new TestResult(resNameI + GetConditionString(), protocol.ID, Limits.ContainsKey(resNameI) ? Limits[resNameI] : null, ChipCondition);
                                    resVolt.Value = calVolt;
                                    resCurr.Value = calCurr;

                                    // Add throws on a duplicate key, so calibration results can be
                                    // stored only once per run; Execute clears Results before each
                                    // run.
                                    this.Results.Add(resNameV, resVolt);
                                    this.Results.Add(resNameI, resCurr);
                                }
                            }
                            break;
                        case StartupConditionEnum.AP5V:
                        case StartupConditionEnum.AP3V3:
                            resNameVoltage = "VDD_AP";
                            resNameCurrent = "IDD_AP";

                            volt = BoardResult.SupplyVoltage;
                            List<double> applCurrents = new List<double>();

                            // The AP current is also the minimum of 100 samples. For AP stages,
                            // the sensor reset and 50 ms pause happen here, after sampling,
                            // instead of in the step below.
                            for (int i = 0; i < 100; i++)
                            {
                                SupplyResult res = InterfaceBoard.Instance.ReadPower();
                                applCurrents.Add(res.SupplyCurrent);
                            }

                            InterfaceBoard.Instance.ResetSensor();
                            System.Threading.Thread.Sleep(50);
                            curr = applCurrents.Min();
                            // Needs IDD_CAL from an earlier CT stage in this run. Example: an AP
                            // minimum of 15.0 and IDD_CAL 11.8 give a delta of 3.2. If calibration
                            // failed, IDD_CAL is 0 and the delta equals the AP current.
                            if (Calibrated && Results.ContainsKey("IDD_CAL"))
                            {
                                string resNameI = "dIDD_AP-CAL";

                                TestResult resCurrDelta = new TestResult(resNameI + GetConditionString(), protocol.ID, Limits.ContainsKey(resNameI) ? Limits[resNameI] : null, ChipCondition);
                                resCurrDelta.Value = curr - Results["IDD_CAL"].Value;

                                this.Results.Add(resNameI, resCurrDelta);
                            }
                            break;
                    }
                }

                // Resets the sensor after the LV and CT stages; successful AP stages were already
                // reset above.
                if (condition != StartupConditionEnum.AP5V&&condition!=StartupConditionEnum.AP3V3)
                {
                    InterfaceBoard.Instance.ResetSensor();
                    System.Threading.Thread.Sleep(50);
                }
            }
            catch (Exception e)
            {
                // The exception does not propagate, so later stages still run. The protocol is
                // marked as having thrown, but AllInLimits is left to the limit check.
                _logger.Error(e);
                InterfaceBoard.Instance.ResetSensor();
                protocol.HasThrownException = true;
            }
            finally
            {
                // Every enum value maps to a name pair, so both results are always recorded.
                // Because they hold numbers (0 after a failure) and never NaN, Execute always
                // checks them against their limits.
                TestResult resVolt = new TestResult(resNameVoltage + GetConditionString(), protocol.ID, Limits.ContainsKey(resNameVoltage) ? Limits[resNameVoltage] : null, ChipCondition);
                TestResult resCurr = new TestResult(resNameCurrent + GetConditionString(), protocol.ID, Limits.ContainsKey(resNameCurrent) ? Limits[resNameCurrent] : null, ChipCondition);
                resVolt.Value = volt;
                resCurr.Value = curr;

                this.Results.Add(resNameVoltage, resVolt);
                this.Results.Add(resNameCurrent, resCurr);
            }
        }
    }
}
