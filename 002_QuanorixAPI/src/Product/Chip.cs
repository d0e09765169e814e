/*
 * Holds the state of one chip in a product: its one-based position, configuration options,
 * constants and memory map. Setting the memory map writes the product name into three of its
 * configurations and raises a change for MemoryMapDefined. EnableDisplay asks the encoder manager
 * singleton afresh on every read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using galverex.DataBinding;
using Quanorix.API.Database;
using Quanorix.API.Definitions;
using Quanorix.API.Hardware;

namespace Quanorix.API.Product
{
    public class Chip : NotifyPropertyChanged
    {
        // Properties
        Product _product;
        int _chipNbrInDevice;
        MemoryMapping _memMap;

        // Constructor
        public Chip(Product product, Int32 index) : base()
        {
            _product = product;
            // The index passed in is zero-based, while the stored number is one-based; ChipIndex
            // subtracts the one again.
            _chipNbrInDevice = index + 1;
        }

        // Accessors
        public Dictionary<ConfigurationEnum, List<ConfigurationOption>> ConfigurationOptions { get; private set; } = new Dictionary<ConfigurationEnum, List<ConfigurationOption>>();

        [Category("Constants")]
        [Description("Constants read from the product file.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public Dictionary<Product.ConstantsEnum, ushort> Constants { get; private set; } = new Dictionary<Product.ConstantsEnum, ushort>();

        public int ChipNbrInDevice { get { return _chipNbrInDevice; } }
        public int ChipIndex { get { return _chipNbrInDevice - 1; } }

        public bool EnableDisplay
        {
            get
            {
                if(ChipIndex == EncoderManager.Instance.DefaultActiveChipIndex)
                {
                    return true;
                }
                else
                {
                    // A chip other than the default active one is shown only when an active
                    // product exists and its code is not an IT sensor. With no active product, the
                    // ?? yields true, so the result is false.
                    return !(EncoderManager.Instance.ActiveProduct?.Code.IsITSensor ?? true);
                }
            }
        }


        [Browsable(false)]
        public MemoryMapping MemoryMap
        {
            get { return _memMap; }
            // The setter reads MemoryMap straight after the change, so it expects a non-null map.
            set
            {
                ChangeProperty(ref _memMap, value);
                // Set back encoder type, needed for display in grid
                MemoryMap.ConfigurationFirstChoice.EncoderType = _product.Name;
                MemoryMap.ConfigurationOTP.EncoderType = _product.Name;
                MemoryMap.ConfigurationRAM.EncoderType = _product.Name;
                // MemoryMapDefined is derived from _memMap and has no setter, so bindings learn of
                // its change only through this call.
                RaisePropertyChanged("MemoryMapDefined");
            }
        }
        [Category("Dependencies")]
        public bool MemoryMapDefined { get { return _memMap != null; } }
    }
}
