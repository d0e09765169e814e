/*
 * Holds the serial port parameters and raises change notifications through ChangeProperty. Every
 * property is marked for parameter-node serialisation, and IgnoreReadingNonExistant lets stored
 * data omit any of them. ComPort accepts only names that match a COM pattern and throws
 * FormatException otherwise. GetConfig returns null.
 */
using System.ComponentModel;
using System.IO.Ports;
using System.Text.RegularExpressions;
using galverex.DataBinding;
using galverex.Serialization.ParameterNodes;

namespace Quanorix.API.Hardware
{
    /// <summary>
    /// Serial port settings
    /// </summary>
    [ParameterNode]
    public class SerialPortSettings : NotifyPropertyChanged, IParameterNodeSerializable
    {
        /// <summary>
        /// Defaults are COM3, 115200 baud, a 1000 ms timeout, 8 data bits and one stop bit.
        /// </summary>
        private string _comPort = "COM3";
        private int _baudrate = 115200;
        private int _timeOut = 1000;
        /// <summary>
        /// Left uninitialised, so parity is default(Parity), which is Parity.None.
        /// </summary>
        private Parity _parity;
        private int _dataBits = 8;
        private StopBits _stopBits = StopBits.One;

        /// <summary>
        /// Constructor
        /// </summary>
        public SerialPortSettings() : base(null)
        { }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="comport"></param>
        public SerialPortSettings(string comport) : base(null)
        {
            // An invalid name falls back to COM3 and bypasses the change notification. Only
            // FormatException is caught, so a null argument still throws.
            try
            {
                ComPort = comport;
            }
            catch (System.FormatException)
            {
                _comPort = "COM3";
            }
        }

        /// <summary>
        /// The com port
        /// </summary>
        [ParameterNodeProperty(IgnoreReadingNonExistant = true)]
        public string ComPort
        {
            get { return _comPort; }
            set
            {
                // The value is trimmed and upper-cased first, so " com5 " is stored as "COM5".
                // IsMatch looks for the pattern anywhere, and the whole string is stored.
                var regex = new Regex(@"\bCOM\d+\b");
                value = value.Trim().ToUpper();
                if (regex.IsMatch(value))
                {
                    ChangeProperty(ref _comPort, value);
                }
                else
                {
                    // Outside the string constructor, the exception reaches the caller and the old
                    // port is kept.
                    throw new System.FormatException("Enter a valid com port (e.g. COM1, COM14, ...)");
                }
            }
        }

        /// <summary>
        /// The baudrate
        /// </summary>
        [ParameterNodeProperty(IgnoreReadingNonExistant = true)]
        public int Baudrate { get { return _baudrate; } set { ChangeProperty(ref _baudrate, value); } }

        /// <summary>
        /// The time out (in milliseconds)
        /// </summary>
        [ParameterNodeProperty(IgnoreReadingNonExistant = true), DisplayName("Time Out")]
        public int TimeOut { get { return _timeOut; } set { ChangeProperty(ref _timeOut, value); } }

        /// <summary>
        /// The parity
        /// </summary>
        [ParameterNodeProperty(IgnoreReadingNonExistant = true), DisplayName("Parity")]
        public Parity PortParity { get { return _parity; } set { ChangeProperty(ref _parity, value); } }

        /// <summary>
        /// The data bits
        /// </summary>
        [ParameterNodeProperty(IgnoreReadingNonExistant = true), DisplayName("Data Bits")]
        public int DataBits { get { return _dataBits; } set { ChangeProperty(ref _dataBits, value); } }

        /// <summary>
        /// The stop bits
        /// </summary>
        [ParameterNodeProperty(IgnoreReadingNonExistant = true), DisplayName("Stop Bits")]
        public StopBits StopBits { get { return _stopBits; } set { ChangeProperty(ref _stopBits, value); } }

        /// <summary>
        /// Reading a node changes no settings.
        /// </summary>
        public void SetConfig(ParameterNode node)
        {
        }

        public ParameterNode GetConfig()
        {
            // Connection settings do not need to serialize
            return null;
        }
    }
}
