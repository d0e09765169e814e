/*
 * Holds one product definition and rebuilds it from the stored product, limit and memory file
 * texts of a database record. CreateFromDB reads the product file to get the Product and its
 * chips. It then stamps the database values on it, attaches the test sequence from the limit file
 * and gives each chip a memory map. Last, it derives the ProductCode from chip constants and one
 * IO control byte per chip. Setters go through the inherited ChangeProperty, and assigning
 * ActiveTarget pushes the target into every chip's core configuration and its BB and CC option
 * lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Quanorix.API.Database;
using Quanorix.API.Definitions;
using Quanorix.API.FileImport;
using Quanorix.API.Test;

namespace Quanorix.API.Product
{
    public class Product : DataBlob
    {

        #region Members

        /// <summary>
        /// A placeholder name and ID -1 remain until they are assigned; since Equals compares only
        /// ID, two products still at -1 are equal.
        /// </summary>
        private string _name = "PO_XXXX";
        private int _id = -1;
        private string _prodFile;
        private string _memFile;
        private string _limitFile;
        private int _nbrOfChips;
        private Quanorix.API.Definitions.ChipVersion _chipversion;
        private List<Chip> _chips = new List<Chip>();
        private ProductCode _code;
        private TestSequence _sequence;
        private PanelMapping _mapping;
        private Target _target;

        #endregion Members
        [Category("General")]
        [DisplayName("Product name")]
        [Description("Product name defined in PRODUCT (*.prod) file.")]
        public string Name
        {
            get { return _name; }
            set { ChangeProperty(ref _name, value, "Name"); }
        }
        public string ShortName
        {
            // Text before the first hyphen, or the whole name when there is none: "AB-12-X" gives
            // "AB", and a name starting with a hyphen gives an empty string.
            get { return Name.Contains("-") ? Name.Substring(0, Name.IndexOf("-")) : Name; }
        }
        [Category("General")]
        [DisplayName("Product ID")]
        [Description("Product ID defined in database. -1 if not yet stored to database.")]
        public int ID
        {
            get { return _id; }
            set { ChangeProperty(ref _id, value, "ID"); }
        }
        [Category("Files")]
        [DisplayName("Product File")]
        [Description("Product File defined in database.")]
        public string ProductFile
        {
            get { return _prodFile; }
            set { ChangeProperty(ref _prodFile, value, "ProductFile"); }
        }
        [Category("Files")]
        [DisplayName("Memory File")]
        [Description("Memory File defined in database.")]
        public string MemoryFile
        {
            get { return _memFile; }
            set { ChangeProperty(ref _memFile, value, "MemoryFile"); }
        }
        [Category("Files")]
        [DisplayName("Limit File")]
        [Description("Limit File defined in database.")]
        public string LimitFile
        {
            get { return _limitFile; }
            set { ChangeProperty(ref _limitFile, value, "LimitFile"); }
        }
        [Category("General")]
        [DisplayName("Number of encoder chips")]
        [Description("Number of encoder chips on the product device.")]
        public int NumberOfChips
        {
            get { return _nbrOfChips; }
            set { ChangeProperty(ref _nbrOfChips, value, "NumberOfChips"); }
        }
        public Definitions.ChipVersion ChipVersion
        {
            get { return _chipversion; }
            set { ChangeProperty(ref _chipversion, value, "ChipVersion"); }
        }
        public List<Chip> Chips
        {
            // Returns the live list itself, so chips are added to it directly; there is no setter.
            get { return _chips; }
        }
        public List<Target> Targets
        {
            get; private set;
        } = new List<Target>();
        [Category("General")]
        [Description("Product code defined in product file. This code is read from device to identify it's product.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public ProductCode Code
        {
            get { return _code; }
            set { ChangeProperty(ref _code, value, "Code"); }
        }
        [Browsable(false)]
        public TestSequence Sequence
        {
            get { return _sequence; }
            // TestSequenceDefined is computed from _sequence, so its change is announced here too,
            // after the sequence itself.
            set { ChangeProperty(ref _sequence, value, "Sequence"); RaisePropertyChanged("TestSequenceDefined"); }
        }
        [Category("Dependencies")]
        public bool TestSequenceDefined
        {
            get { return _sequence != null; }
        }
        [Category("Mapping")]
        [Description("Mapping information for panels of the product.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public PanelMapping Mapping
        {
            get { return _mapping; }
            set { ChangeProperty(ref _mapping, value, "Mapping"); }
        }

        public Target ActiveTarget
        {
            get { return _target; }
            set
            {
                // The loop below reads _target rather than value, so it depends on ChangeProperty
                // having stored the new target first; a null target is pushed down as well.
                ChangeProperty(ref _target, value, "ActiveTarget");

                foreach (var chip in _chips)
                {
                    chip.MemoryMap.ConfigurationRAM.Core.Target = _target;

                    // The casts require every BB entry to be a MaxSpeedOption and every CC entry a
                    // ResolutionOption; any other type throws InvalidCastException here.
                    foreach (var option in chip.ConfigurationOptions[ConfigurationEnum.BB])
                        ((MaxSpeedOption)option).Target = _target;

                    foreach (var option in chip.ConfigurationOptions[ConfigurationEnum.CC])
                        ((ResolutionOption)option).Target = _target;
                }
            }
        }

        /// <summary>
        /// Keys into each chip's Constants dictionary; CreateFromDB reads ENC_PACKAGE and ENC_TYPE
        /// from it to build the product code.
        /// </summary>
        public enum ConstantsEnum { FREQUENCY, ENC_PACKAGE, ENC_TYPE }

        #region Constructor

        public Product()
        {
        }

        #endregion Constructor

        #region static Methode CreateFromDB
        /// <summary>
        /// Order matters here. Reading the product file creates the Product and its chips, so the
        /// database values, sequence and memory maps can only be applied after it, and the product
        /// code needs the memory maps for its IO control bytes. Each stored text goes through
        /// StringToBlobArray before it is read.
        /// </summary>
        public static Product CreateFromDB(int id, string name, string prodFile, string limitFile, string memFile)
        {
            Quanorix.API.FileImport.ProductFileReader fileReader = new Quanorix.API.FileImport.ProductFileReader();
            Product product = fileReader.Read(StringToBlobArray(prodFile), 0);
            product.ID = id;
            product.ProductFile = prodFile;
            product.LimitFile = limitFile;
            product.MemoryFile = memFile;
            // Set after the read, so the database name replaces whatever name the read produced.
            product.Name = name;

            LimitFileReader limfileReader = new LimitFileReader();
            product.Sequence = limfileReader.Read(StringToBlobArray(limitFile), 0);

            foreach (Chip chip in product.Chips)
            {
                // The same memory file text is parsed once per chip, with the chip's ChipIndex as
                // the second argument where the other readers get 0.
                MemoryFileReader memFileReader = new MemoryFileReader();
                chip.MemoryMap = memFileReader.Read(StringToBlobArray(memFile), chip.ChipIndex);
            }
            // Indexed by ChipIndex but sized by chip count, so chip indices must run from 0 to
            // Count - 1.
            byte[] IOControlConfigRegisters = new byte[product.Chips.Count];

            foreach (Chip chip in product.Chips)
            {
                byte c1 = chip.MemoryMap.MemoryEntries[Quanorix.API.Communication.HIDCommunication.ADDR_OTP_C1_IOCONFIGCTRL].Data;
                byte c2 = chip.MemoryMap.MemoryEntries[Quanorix.API.Communication.HIDCommunication.ADDR_OTP_C2_IOCONFIGCTRL].Data;
                // C2 wins unless it reads 255, in which case C1 is used: C1 = 0x12 with C2 = 0xFF
                // stores 0x12, while C2 = 0x34 stores 0x34.
                IOControlConfigRegisters[chip.ChipIndex] = c2 == 255 ? c1 : c2;
            }
            // Branches on NumberOfChips, not Chips.Count; any value other than 1 takes the
            // two-chip path, which reads Chips[0] and Chips[1]. If a needed constant is missing,
            // Code is left unset.
            if (product.NumberOfChips == 1)
            {
                if (product.Chips[0].Constants.ContainsKey(ConstantsEnum.ENC_PACKAGE) && product.Chips[0].Constants.ContainsKey(ConstantsEnum.ENC_TYPE))
                    product.Code = new ProductCode(product.Chips[0].Constants[ConstantsEnum.ENC_PACKAGE], (byte)product.Chips[0].Constants[ConstantsEnum.ENC_TYPE],
                        GlobalDefinitions.ChipVersionCode(product.ChipVersion), IOControlConfigRegisters[0]);
            }
            else
            {
                // Package and the chip 1 type come from the first chip and the second type from
                // Chips[1]; chip2existant is passed as true, and each chip supplies its own IO
                // control byte.
                if (product.Chips[0].Constants.ContainsKey(ConstantsEnum.ENC_PACKAGE) && product.Chips[0].Constants.ContainsKey(ConstantsEnum.ENC_TYPE) && product.Chips[1].Constants.ContainsKey(ConstantsEnum.ENC_TYPE))
                    product.Code = new ProductCode(product.Chips[0].Constants[ConstantsEnum.ENC_PACKAGE], (byte)product.Chips[0].Constants[ConstantsEnum.ENC_TYPE],
                        GlobalDefinitions.ChipVersionCode(product.ChipVersion), IOControlConfigRegisters[0],
                        true, (byte)product.Chips[1].Constants[ConstantsEnum.ENC_TYPE], IOControlConfigRegisters[1]);
            }
            return product;
        }
        #endregion static Methode CreateFromDB

        #region override ToString
        public override string ToString()
        {
            return string.Format("{0} - {1}", ID, Name);
        }
        #endregion override ToString

        public override bool Equals(object obj)
        {
            Product tmp = obj as Product;
            // Identity is the database ID only, with name and file contents ignored; GetHashCode
            // follows the same rule.
            return tmp != null && this.ID.Equals(tmp.ID);
        }
        public override int GetHashCode()
        {
            return this.ID.GetHashCode();
        }
    }
}
