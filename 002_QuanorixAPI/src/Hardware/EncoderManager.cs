using System.Collections.Generic;
using System.Linq;
using galverex.DataBinding;
using Quanorix.API.Definitions;
using Quanorix.API.Product;

namespace Quanorix.API.Hardware
{
    /// <summary>
    /// Holds the product and chip being worked on and looks up their configuration options by
    /// the code read from the chip's memory.
    /// </summary>
    public class EncoderManager : NotifyPropertyChanged
    {
        static readonly EncoderManager _instance = new EncoderManager();

        Product.Product _activeProduct;
        Chip _activeChip;

        EncoderManager() : base(null)
        { }

        public static EncoderManager Instance { get { return _instance; } }

        /// <summary>
        /// Setting a product also makes its default chip the active chip.
        /// </summary>
        public Product.Product ActiveProduct
        {
            get { return _activeProduct; }
            set
            {
                // Products compare by database ID (every unsaved one has -1), so the new object is
                // taken even when it counts as equal to the old one.
                _activeProduct = value;
                RaisePropertyChanged();
                ActiveChip = DefaultActiveChip;
            }
        }

        public Chip ActiveChip { get { return _activeChip; } set { ChangeProperty(ref _activeChip, value); } }

        /// <summary>
        /// The chip the product code names as default (chip 2 of an IT sensor pairing), else 0.
        /// </summary>
        public int DefaultActiveChipIndex { get { return ActiveProduct?.Code?.GetDefaultActiveChipIndex() ?? 0; } }

        public Chip DefaultActiveChip
        {
            get { return ActiveProduct != null && ActiveProduct.Chips.Count > DefaultActiveChipIndex ? ActiveProduct.Chips[DefaultActiveChipIndex] : null; }
        }

        public OrientationOption GetOrientationOption(byte code, int chip) { return getOption<OrientationOption>(ConfigurationEnum.A, code, chip); }

        public MaxSpeedOption GetMaxSpeedOption(byte code, int chip) { return getOption<MaxSpeedOption>(ConfigurationEnum.BB, code, chip); }

        public ResolutionOption GetResolutionOption(byte code, int chip) { return getOption<ResolutionOption>(ConfigurationEnum.CC, code, chip); }

        public LUTOption GetLUTOption(byte code, int chip) { return getOption<LUTOption>(ConfigurationEnum.D, code, chip); }

        public VoltageOption GetVoltageOption(byte code, int chip) { return getOption<VoltageOption>(ConfigurationEnum.E, code, chip); }

        /// <summary>
        /// The option of the chip with that code, or null when there is no active product or the
        /// product defines no such option.
        /// </summary>
        private T getOption<T>(ConfigurationEnum config, byte code, int chip) where T : ConfigurationOption
        {
            List<ConfigurationOption> options = null;
            if (ActiveProduct == null || !ActiveProduct.Chips[chip].ConfigurationOptions.TryGetValue(config, out options))
                return null;
            return options.FirstOrDefault(o => o.Code == code) as T;
        }
    }
}
