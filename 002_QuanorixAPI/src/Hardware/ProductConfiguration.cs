/*
 * Groups a product's encoder configuration: core settings, one EncoderLUT per chip keyed by chip
 * index, a serial number, the selected LUT option and an encoder type string. Every setter goes
 * through ChangeProperty. Changing SelectedLUTOption pushes the matching option from the active
 * product's chips into each chip's LUT, so EncoderManager must have an active product at that
 * point. InitLUT builds the per-chip dictionary, and CopyFrom and CopyFromWOTarget expect it to be
 * built already. ToString turns the selected options into a compact type code.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using galverex.Serialization.ParameterNodes;
using Quanorix.API.Definitions;
using Quanorix.API.Product;

namespace Quanorix.API.Hardware
{
    [ParameterNode]
    public class ProductConfiguration : EncoderConfigurationBase
    {
        bool _enabled;
        CoreEncoderConfiguration _core;
        LUTOption _selectedLUTOption;
        Dictionary<int, EncoderLUT> _lut = new Dictionary<int, EncoderLUT>();
        SerialNumber _encoderSN;
        string _encoderType;

        /// <summary>
        /// This constructor leaves Core and SN null.
        /// </summary>
        ProductConfiguration() { }

        public ProductConfiguration(ConfigurationLocation loc) : base(loc)
        {
            _core = new CoreEncoderConfiguration(loc);
            // The LUT option starts as one built from (0, 0) until InitLUT or the setter replaces
            // it.
            _selectedLUTOption = new LUTOption(00, 00);
            // there is no default value for SN so it need to be assigned. 
            _encoderSN = new SerialNumber(loc);
        }

        public bool Enabled { get { return _enabled; } set { ChangeProperty(ref _enabled, value); } }

        [ParameterNodeProperty]
        public CoreEncoderConfiguration Core { get { return _core; } set { ChangeProperty(ref _core, value); } }

        [ParameterNodeProperty]
        public LUTOption SelectedLUTOption { get { return _selectedLUTOption; } set 
            { 
                // Only an actual change updates the chips. Each chip's option list is searched by
                // Option number, and First throws if no entry matches.
                if (!value.Equals(_selectedLUTOption))
                {
                    foreach (var enc in LUT)
                    {
                        enc.Value.LUTOption = EncoderManager.Instance.ActiveProduct.Chips[enc.Key].ConfigurationOptions[ConfigurationEnum.D].First(x => x.Option == value.Option) as LUTOption;
                    }
                }
                ChangeProperty(ref _selectedLUTOption, value); 
            } }

        [ParameterNodeProperty]
        public Dictionary<int, EncoderLUT> LUT { get { return _lut; } set { ChangeProperty(ref _lut, value); } }

        [ParameterNodeProperty(IgnoreReadingNonExistant = true), DisplayName("Encoder SN")]
        public SerialNumber SN { get { return _encoderSN; } set { ChangeProperty(ref _encoderSN, value); } }

        [ParameterNodeProperty]
        public string EncoderType { get { return _encoderType; } set { ChangeProperty(ref _encoderType, value); } }

        private bool LUTCanWrite()
        {
            var retVal = true;
            foreach (var lut in LUT)
            {
                // Every chip's LUT must be writable. An empty dictionary yields true.
                retVal &= lut.Value.CanWrite;
            }

            return retVal;
        }

        public bool CanWrite
        {
            get { return Core.CanWrite && LUTCanWrite() && SN.CanWrite; }
        }

        public override void CopyFrom(EncoderConfigurationBase src)
        {
            // A source of another type is ignored. LUT entries are looked up by this object's
            // keys, so the source needs every one of them. Enabled, SelectedLUTOption and
            // EncoderType are not copied.
            var temp = src as ProductConfiguration;
            if (temp != null)
            {
                Core.CopyFrom(temp.Core);
                foreach (var lut in LUT)
                {
                    lut.Value.CopyFrom (temp.LUT[lut.Key]);
                }
                SN.CopyFrom(temp.SN);
            }
        }

        /// <summary>
        /// Same as CopyFrom, except that the core is copied through Core.CopyFromWOTarget.
        /// </summary>
        public void CopyFromWOTarget(EncoderConfigurationBase src)
        {
            var temp = src as ProductConfiguration;
            if (temp != null)
            {
                Core.CopyFromWOTarget(temp.Core);
                foreach (var lut in LUT)
                {
                    lut.Value.CopyFrom(temp.LUT[lut.Key]);
                }
                SN.CopyFrom(temp.SN);
            }
        }

        public override string ToString()
        {
            // For example, an EncoderType of "AB-1" splits into two tokens, so "AB-" is prepended.
            // A type with no '-' gets no prefix.
            var tokens = EncoderType?.Split('-') ?? new string[0];
            if (tokens.Length > 1)
            {
                // The digits are orientation (1), max speed (2), resolution (2), LUT (1) and
                // voltage (1). For example, the options 1, 5, 12, 0, 2 give "1051202". Missing
                // parts become zeros.
                return $"{tokens[0]}-{Core?.Orientation?.Option.ToString("0") ?? "0"}{Core?.MaxSpeed?.Option.ToString("00") ?? "00"}{Core?.Resolution?.Option.ToString("00") ?? "00"}{SelectedLUTOption?.Option.ToString("0") ?? "0"}{Core?.Voltage?.Option.ToString("0") ?? "0"}";
            }
            else
            {
                return $"{Core?.Orientation?.Option.ToString("0") ?? "0"}{Core?.MaxSpeed?.Option.ToString("00") ?? "00"}{Core?.Resolution?.Option.ToString("00") ?? "00"}{SelectedLUTOption?.Option.ToString("0") ?? "0"}{Core?.Voltage?.Option.ToString("0") ?? "0"}";
            }
        }

        public override void SetConfig(ParameterNode node) { }

        public override ParameterNode GetConfig()
        {
            // Products does not need to serialize
            return null;
        }

        public void InitLUT(int nbrOfChips, int defaultChipIndex, ConfigurationLocation loc)
        {
            // Each chip index from 0 to nbrOfChips-1 gets a new default EncoderLUT.
            _lut.Clear();
            for (int i = 0; i < nbrOfChips; i++)
            {
                _lut.Add(i, new EncoderLUT(loc));
            }

            // defaultChipIndex must be below nbrOfChips. Going through the property runs the
            // propagation logic above when the option differs.
            SelectedLUTOption = _lut[defaultChipIndex].LUTOption;
        }
    }
}
