using galverex.DataBinding;
using galverex.Serialization.ParameterNodes;
using Quanorix.API.Definitions;

namespace Quanorix.API.Hardware
{
    /// <summary>
    /// Base of the encoder configuration parts (core, LUT, serial number). Location tells where
    /// the configuration lives; CanWrite tells whether its OTP range is still blank.
    /// </summary>
    public abstract class EncoderConfigurationBase : NotifyPropertyChanged, IParameterNodeSerializable
    {
        bool _canWrite;

        protected EncoderConfigurationBase() : base(null)
        { }

        protected EncoderConfigurationBase(ConfigurationLocation loc) : base(null)
        {
            Location = loc;
        }

        public ConfigurationLocation Location { get; private set; }

        public bool CanWrite { get { return _canWrite; } set { ChangeProperty(ref _canWrite, value); } }

        /// <summary>
        /// Copies the values of a source of the same type; other sources are ignored.
        /// </summary>
        public virtual void CopyFrom(EncoderConfigurationBase src)
        { }

        public abstract void SetConfig(ParameterNode node);

        public abstract ParameterNode GetConfig();
    }
}
