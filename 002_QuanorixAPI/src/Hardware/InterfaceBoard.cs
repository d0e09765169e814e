using System;
using System.Threading.Tasks;
using Quanorix.API.Communication;
using Quanorix.API.Definitions;
using Quanorix.API.Exceptions;
using Quanorix.API.Results;

namespace Quanorix.API.Hardware
{
    /// <summary>
    /// The one way of the API to the encoder: turns the calls of tests and linearisations into
    /// commands of the link the caller hands over in Communicator. Commands without a result throw
    /// an AssistException when the link reports a failure.
    /// </summary>
    public class InterfaceBoard
    {
        private IEncoderCommmunication _communicator;
        private bool _resetUponIndex;

        public static InterfaceBoard Instance { get; } = new InterfaceBoard();

        private InterfaceBoard()
        {
        }

        /// <summary>
        /// Raised for every point the encoder pushes in triggered mode, with the link's event
        /// arguments.
        /// </summary>
        public event EventHandler NewTriggeredMeasurementPointReceived;

        /// <summary>
        /// Link to the encoder; nothing is sent until the caller sets one. A new link starts with
        /// the encoder's Z0 count off.
        /// </summary>
        public IEncoderCommmunication Communicator
        {
            get { return _communicator; }
            set
            {
                if (_communicator != null) _communicator.TriggeredMeasurementPointsReceived -= onTriggeredMeasurementPoint;
                _communicator = value;
                _resetUponIndex = false;
                if (_communicator != null) _communicator.TriggeredMeasurementPointsReceived += onTriggeredMeasurementPoint;
            }
        }

        /// <summary>
        /// Resolution of the reference encoder: distance per count for a scale, counts per
        /// revolution for a code wheel.
        /// </summary>
        public double ReferenceEncoderResolution { get; set; }

        /// <summary>
        /// Selects what StartRAM starts: ADC sampling, polled counters or triggered points.
        /// </summary>
        public MeasurementModeEnum MeasurementMode { get; set; } = MeasurementModeEnum.NORMAL;

        public EncoderConfiguration ActiveConfiguration { get; set; }

        /// <summary>
        /// Both are taken from the encoder's answer when the test mode is started.
        /// </summary>
        public bool IsTwinChip { get; private set; }
        public bool IsTurboMode { get; private set; }

        /// <summary>
        /// Whether the counter restarts at every index; a change toggles the encoder's Z0 count.
        /// </summary>
        public bool ResetUponIndex
        {
            get { return _resetUponIndex; }
            set
            {
                if (value == _resetUponIndex) return;
                check(Link.ChangeZ0Count(out bool enabled));
                _resetUponIndex = enabled;
            }
        }

        private IEncoderCommmunication Link
        {
            get
            {
                if (_communicator == null) throw new AssistNoCumminicatorException();
                if (!_communicator.IsConnected()) throw new NotConnectedException();
                return _communicator;
            }
        }

        private static void check(BaseResult res)
        {
            if (res.Status != ResultStatus.Success)
                throw new AssistCommunicationException(res.Message);
        }

        private void onTriggeredMeasurementPoint(object sender, EventArgs e)
        {
            NewTriggeredMeasurementPointReceived?.Invoke(this, e);
        }

        #region measurement
        /// <summary>
        /// Sends the RAM core parameters and LUT of the default active chip, then starts what the
        /// MeasurementMode asks for.
        /// </summary>
        public void StartRAM()
        {
            var map = EncoderManager.Instance.DefaultActiveChip.MemoryMap;
            foreach (var param in map.CreateCoreScript(ConfigurationLocation.RAM))
                check(Link.WriteParam(param.Item1, param.Item2));
            foreach (var word in map.CreateLUTScript(ConfigurationLocation.RAM))
                check(Link.WriteLUT(word.Item1, word.Item2));

            switch (MeasurementMode)
            {
                case MeasurementModeEnum.DAQ:
                    check(Link.DAQ());
                    break;
                case MeasurementModeEnum.NORMAL:
                    check(Link.StartCounter1Ref());
                    break;
                case MeasurementModeEnum.TRIGGERED:
                    check(Link.StartABI1());
                    break;
            }
        }

        public void StopEncoder()
        {
            check(Link.StopCounterRef());
        }

        /// <summary>
        /// Completes once count triggered points have been raised.
        /// </summary>
        public Task<CommandResult> ReadABI(ushort count)
        {
            return Link.ReadABI(count);
        }

        /// <summary>
        /// Counter and reference counter in one CounterRefResult.
        /// </summary>
        public BaseResult ReadSingleMeasurement()
        {
            return Link.ReadCounter32Ref();
        }

        public BaseResult ReadADC()
        {
            return Link.ReadADC();
        }
        #endregion

        #region sensor and memory
        public void ResetSensor()
        {
            check(Link.ResetSensor());
        }

        /// <summary>
        /// Selects sensor 1 or 2; the encoder only toggles, so a second toggle follows when the
        /// first did not reach it.
        /// </summary>
        public void SetSensor(int sensor)
        {
            if (Link.ChangeSensor().Value != sensor)
                Link.ChangeSensor();
        }

        public void SwitchSensor()
        {
            Link.ChangeSensor();
        }

        public ReadParameterResult GetVersion()
        {
            return Link.Version();
        }

        public ReadParameterResult Read(ushort address)
        {
            return Link.Read(address);
        }

        public ReadParameterResult ReadParameter(ushort address)
        {
            return Link.ReadParam(address);
        }

        public void WriteParameter(ushort address, byte value)
        {
            check(Link.WriteParam(address, value));
        }
        #endregion

        #region supply
        /// <summary>
        /// With check set, a supply the link reports as failed throws an
        /// AssistEncoderSupplyException.
        /// </summary>
        public SupplyResult SetVDDValue(double vdd, bool check)
        {
            var res = Link.SetVDDValue(vdd);
            if (check && res.Status != ResultStatus.Success)
                throw new AssistEncoderSupplyException(res.Message);
            return res;
        }

        /// <summary>
        /// Test mode: CT mode, then the init answer that tells twin chip and turbo mode.
        /// </summary>
        public SupplyResult StartCT()
        {
            var ct = Link.SetCTMode();
            if (ct.Status != ResultStatus.Success)
                return new SupplyResult(ct.Message);

            var init = Link.InitMode();
            IsTwinChip = !init.IsSingleChip;
            IsTurboMode = init.IsTurbo;
            return init;
        }

        public SupplyResult StartAP()
        {
            return Link.ApplicationMode();
        }

        public SupplyResult Check2V()
        {
            return Link.Check2V();
        }

        public SupplyResult Check3V()
        {
            return Link.Check3V();
        }

        public SupplyResult Calibrate()
        {
            return Link.Calibrate();
        }

        public SupplyResult ReadPower()
        {
            return Link.ReadPower();
        }
        #endregion
    }
}
