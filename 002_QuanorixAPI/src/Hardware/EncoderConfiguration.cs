using galverex.Serialization.ParameterNodes;
using Quanorix.API.Definitions;

namespace Quanorix.API.Hardware
{
    /// <summary>
    /// The configuration of one chip at one location: core settings, one LUT and the serial
    /// number.
    /// </summary>
    [ParameterNode]
    public class EncoderConfiguration : EncoderConfigurationBase
    {
        CoreEncoderConfiguration _core;
        EncoderLUT _lut;
        SerialNumber _sn;
        string _encoderType;

        EncoderConfiguration()
        { }

        public EncoderConfiguration(ConfigurationLocation loc) : base(loc)
        {
            _core = new CoreEncoderConfiguration(loc);
            _lut = new EncoderLUT(loc);
            _sn = new SerialNumber(loc);
        }

        [ParameterNodeProperty]
        public CoreEncoderConfiguration Core { get { return _core; } set { ChangeProperty(ref _core, value); } }

        [ParameterNodeProperty]
        public EncoderLUT LUT { get { return _lut; } set { ChangeProperty(ref _lut, value); } }

        [ParameterNodeProperty(IgnoreReadingNonExistant = true)]
        public SerialNumber SN { get { return _sn; } set { ChangeProperty(ref _sn, value); } }

        [ParameterNodeProperty(IgnoreReadingNonExistant = true)]
        public string EncoderType { get { return _encoderType; } set { ChangeProperty(ref _encoderType, value); } }

        public override void CopyFrom(EncoderConfigurationBase src)
        {
            var temp = src as EncoderConfiguration;
            if (temp != null)
            {
                Core.CopyFrom(temp.Core);
                LUT.CopyFrom(temp.LUT);
                SN.CopyFrom(temp.SN);
            }
        }

        /// <summary>
        /// The order code, as ProductConfiguration writes it: the part of EncoderType before its
        /// first dash, then one digit for orientation, two for speed, two for resolution, one for
        /// the LUT and one for voltage, zeros for missing parts ("PO_1234-1051232").
        /// </summary>
        public override string ToString()
        {
            var code = $"{Core?.Orientation?.Option.ToString("0") ?? "0"}{Core?.MaxSpeed?.Option.ToString("00") ?? "00"}{Core?.Resolution?.Option.ToString("00") ?? "00"}{LUT?.LUTOption?.Option.ToString("0") ?? "0"}{Core?.Voltage?.Option.ToString("0") ?? "0"}";
            var tokens = EncoderType?.Split('-') ?? new string[0];
            return tokens.Length > 1 ? $"{tokens[0]}-{code}" : code;
        }

        public override void SetConfig(ParameterNode node) { }

        public override ParameterNode GetConfig()
        {
            // The parts are serialized through their properties
            return null;
        }
    }
}
