/*
 * Reads a tab-separated product file with a state machine that only moves forward. A PRODUCT line,
 * a VERSION line and a CHIP line come first, followed by CONFIG sections with per-chip option
 * rows, then CONST lines, a MAPPING block ended by TARGETS, and finally target name lines. Lines
 * that break this order throw FileReaderException, though unknown MAPPING keys and option rows
 * with too few columns are skipped silently. The Product is built up in _product as lines arrive
 * and is returned at the end of input.
 */
using Quanorix.API.Definitions;
using Quanorix.API.Product;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Quanorix.API.FileImport
{
    public class ProductFileReader:FileReader<Product.Product>
    {
        /// <summary>
        /// Each value means the section named in it has been read, and the current value decides
        /// how the next line is parsed.
        /// </summary>
        public enum StatesEnum {
            STARTING,
            PRODUCT_NAME_OK,
            VERSION_OK,
            CHIP_COUNT_OK,
            CONFIG_OK,
            CONST_OK,
            MAPPING_OK,
            TARGETS_OK
        };

        /// <summary>
        /// Neither State nor _product is reset when parsing starts, so a second Read on the same
        /// instance continues from the state in which the previous file ended.
        /// </summary>
        public StatesEnum State { get; private set; }
        /// <summary>
        /// Holds the latest CONFIG name; the option rows that follow are parsed as that
        /// configuration and stored under it.
        /// </summary>
        public ConfigurationEnum ConfigState { get; private set; }

        Product.Product _product;
        protected override Product.Product fromStreamReader(StreamReader reader, int chipid)
        {
            while (!reader.EndOfStream)
            {

                var line = reader.ReadLine();

                var values = line.Split(new char[] { '\t' });

                if (values.Length == 0)
                    continue;

                switch (State)
                {
                    case StatesEnum.STARTING:
                        // A blank first line fails here, because the first column must be exactly
                        // "PRODUCT".
                        if (values[0] != "PRODUCT")
                            throw new FileReaderException("Product file should start with PRODUCT name");

                        // "PRODUCT\tABC" is accepted, while a third column is rejected, even an
                        // empty one from a trailing tab.
                        if (values.Length == 2)
                        {
                            _product = new Product.Product();
                            _product.Mapping = new PanelMapping();
                            _product.Name    = values[1];
                            State = StatesEnum.PRODUCT_NAME_OK;
                        }
                        else
                            throw new FileReaderException("PRODUCT should be followed by ONE name in ONE column.");
                        break;
                    case StatesEnum.PRODUCT_NAME_OK:
                        if (values[0] != "VERSION")
                            throw new FileReaderException("Product name should be followed by chip VERSION (e.g V3C).");
                        else if (values.Length == 2)
                        {
                            ChipVersion version;
                            // Enum.TryParse is case-sensitive here and also accepts a plain
                            // number, which is stored as that ChipVersion value even if no member
                            // has it.
                            if (Enum.TryParse<ChipVersion>(values[1], out version))
                            {
                                _product.ChipVersion = version;
                            }
                            else
                            {
                                throw new FileReaderException("Could not parse VERSION to valid enum value.");
                            }
                            State = StatesEnum.VERSION_OK;
                        }
                        else
                            throw new FileReaderException("VERSION should be followed by ONE version in ONE column.");
                        break;
                    case StatesEnum.VERSION_OK:
                        int ncount;
                        if (values[0] != "CHIP")
                            throw new FileReaderException("PRODUCT name should be followed by no. of chips.");
                        else if (!Int32.TryParse(values[1], out ncount))
                            throw new FileReaderException("CHIP number could not be parsed.");

                        _product.NumberOfChips = ncount;

                        // "CHIP\t2" creates chips with indices 0 and 1; a count of zero or less
                        // creates none.
                        for (int i = 0; i < _product.NumberOfChips; i++)
                        {
                            _product.Chips.Add(new Chip(_product, i));
                        }

                        State = StatesEnum.CHIP_COUNT_OK;

                        break;

                    case StatesEnum.CHIP_COUNT_OK:
                        if (values[0] == "CONFIG")
                        {
                            ConfigurationEnum config = ConfigurationEnum.A;
                            // An unknown CONFIG name throws.
                            if (!Enum.TryParse<ConfigurationEnum>(values[1], out config))
                                throw new FileReaderException("Could not parse CONFIG name " + values[1] + " to valid enum value.");
                            ConfigState = config;
                            // Each chip gets an empty list for this configuration if it has none,
                            // so the option rows below can add to it. Repeating a CONFIG name
                            // keeps the rows already stored.
                            foreach (var chip in _product.Chips)
                            {
                                if (!chip.ConfigurationOptions.ContainsKey(config))
                                    chip.ConfigurationOptions[config] = new List<ConfigurationOption>();
                            }


                        }
                        else if(values[0] == "CONST")
                        {
                            // The first CONST line ends the CONFIG sections; from here on only
                            // further CONST lines or MAPPING are accepted.
                            State = StatesEnum.CONFIG_OK;
                            addConstant(values);
                        }
                        else if (values.Length >= 1+_product.NumberOfChips)
                        {
                            // Option row layout for n chips: columns 0 to n-1 hold each chip's hex
                            // code, column n a decimal line value, n+1 a description, n+2 an
                            // exponent and n+3 a maximum frequency. With two chips,
                            // "0x01\t0x05\t3\tText" gives chip 0 code 1 and chip 1 code 5, both
                            // with line value 3. Rows with fewer than n+1 columns fall through and
                            // are ignored.
                            for (int chip = 0; chip < _product.NumberOfChips; chip++)
                            {
                                Byte otpConfigValue;
                                // The first two characters of each code are dropped as the "0x"
                                // prefix without being checked. The line value must be a decimal
                                // byte from 0 to 255.
                                if (Byte.TryParse(values[chip].Remove(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out otpConfigValue)
                                    && Byte.TryParse(values[_product.NumberOfChips], NumberStyles.Integer, CultureInfo.InvariantCulture, out var lineValue))
                                {
                                    ConfigurationOption conf = null;
                                    switch (ConfigState)
                                    {
                                        case ConfigurationEnum.A:
                                            conf = new OrientationOption(otpConfigValue, lineValue);
                                            break;
                                        case ConfigurationEnum.BB:
                                            Double maxFreq = 0;
                                            byte exp = 0;
                                            // Exponent and maximum frequency are read only when
                                            // both columns exist, and a value that does not parse
                                            // leaves 0.
                                            if (values.Length > _product.NumberOfChips+3)
                                            {
                                                Double.TryParse(values[_product.NumberOfChips + 3], NumberStyles.Float, CultureInfo.InvariantCulture, out maxFreq);
                                                Byte.TryParse(values[_product.NumberOfChips + 2], NumberStyles.Any, CultureInfo.InvariantCulture, out exp);
                                            }
                                            conf = new MaxSpeedOption(otpConfigValue,lineValue,maxFreq,exp);
                                            break;

                                        case ConfigurationEnum.CC:
                                            byte exponent = 0;
                                            if (values.Length > _product.NumberOfChips+2)
                                            {
                                                // For CC, a missing or unparsable exponent stays 0.
                                                Byte.TryParse(values[_product.NumberOfChips + 2], NumberStyles.Any, CultureInfo.InvariantCulture, out exponent);
                                            }
                                            conf = new ResolutionOption(otpConfigValue, lineValue, exponent,_product.ChipVersion);
                                            break;

                                        case ConfigurationEnum.D:
                                            conf = new LUTOption(otpConfigValue, lineValue);
                                            break;

                                        case ConfigurationEnum.E:
                                            conf = new VoltageOption(otpConfigValue, lineValue);
                                            break;

                                            
                                    }

                                    // The description column is optional; without it, Description
                                    // is not set.
                                    if (values.Length > _product.NumberOfChips + 1)
                                    {
                                        conf.Description = values[_product.NumberOfChips + 1];
                                    }

                                    // Each chip receives its own option object, built from its own
                                    // code column, and all are added under the current CONFIG
                                    // name.
                                    _product.Chips[chip].ConfigurationOptions[ConfigState].Add(conf);


                                }
                                else
                                {
                                    throw new FileReaderException("Could not parse configuration code value to byte. Should be in hex format. Product: "+ _product.Name + ", byte: " + values[chip]);
                                }
                            }
                            
                        }


                        break;
                    case StatesEnum.CONFIG_OK:
                        // CONST lines may repeat. The MAPPING line itself carries no values and
                        // only moves parsing to the mapping block.
                        if (values[0] == "CONST")
                        {
                            addConstant(values);
                        }else if(values[0] == "MAPPING")
                        {
                            State = StatesEnum.CONST_OK;
                        }else
                            throw new FileReaderException("CONSTants should be followed by MAPPING definition");
                        break;
                    case StatesEnum.CONST_OK:
                        // Mapping lines are handed over until processMapping sees TARGETS.
                        processMapping(values);
                        break;

                    case StatesEnum.MAPPING_OK:
                        // Every line after TARGETS is read as comma-separated target names in
                        // column 0, and other columns are ignored. Names for which the database
                        // lookup returns null are skipped.
                        var targetNames = values[0].Split(new char[] { ',' });
                        foreach(var tName in targetNames)
                        {
                            var target = Target.FromDatabase(tName.Trim());
                            if(!(target is null))
                                _product.Targets.Add(target);
                        }
                        break;
                }

            }
            

            // Null if a fresh instance was given input with no lines.
            return _product;
        }

        /// <summary>
        /// Parses "CONST", a ConstantsEnum name and one hex value per chip into each chip's
        /// Constants. With two chips, "CONST\tFREQUENCY\t0x0010\t0x0020" has the required four
        /// columns and gives chip 0 the value 16 and chip 1 the value 32.
        /// </summary>
        private void addConstant(string[] values)
        {
            Product.Product.ConstantsEnum constant = Product.Product.ConstantsEnum.FREQUENCY;

            if (Enum.TryParse<Product.Product.ConstantsEnum>(values[1], out constant))
            {
                // The column count must be exactly the chip count plus two, so an extra trailing
                // tab is rejected.
                if(values.Length == _product.NumberOfChips+2){
                    for(int chip = 0; chip < _product.NumberOfChips; chip++)
                    {
                        ushort val = 0;
                        if (values[2+chip].StartsWith("0x"))
                        {
                            if (UInt16.TryParse(values[2 + chip].Remove(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out val))
                            {
                                try
                                {
                                    // A failing Add is rewrapped with the constant name and the
                                    // original exception text.
                                    _product.Chips[chip].Constants.Add(constant, val);
                                }
                                catch (Exception e)
                                {
                                    throw new FileReaderException(String.Format("Could not add value to constants dictionary of constant {0}. {1}", constant, e));
                                }

                            }
                            else
                            {
                                throw new FileReaderException(String.Format("Could not parse value {0} of constant {1}.", values[2 + chip], constant));
                            }
                        }
                        else
                            throw new FileReaderException(String.Format("Could not parse value {0} of constant {1}. Should be hex representation starting with 0x", values[2 + chip], constant));
                    }
                    
                }
                else
                    throw new FileReaderException(String.Format("Column count for constant {0} invalid. Should have 3 columns.",constant));
            }
            else
                throw new FileReaderException("Could not parse constant name "+ values[1] +" to enum. Is your constant defined?");
        }

        /// <summary>
        /// Sets one PanelMapping field per line from column 1: Z, X, Y, DX and DY as
        /// invariant-culture doubles, NX and NY as integers. TARGETS ends the block, and other keys
        /// are skipped without error.
        /// </summary>
        private void processMapping(string[] values)
        {
            try
            {
                switch (values[0])
                {
                    case "Z": _product.Mapping.Z = Double.Parse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture); break;
                    case "X": _product.Mapping.X = Double.Parse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture); break;
                    case "Y": _product.Mapping.Y = Double.Parse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture); break;
                    case "DX": _product.Mapping.DX = Double.Parse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture); break;
                    case "DY": _product.Mapping.DY = Double.Parse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture); break;
                    // Unlike the doubles, the integers are parsed with the current culture and the
                    // default integer style, so "12" works but "12.0" fails.
                    case "NX": _product.Mapping.NX = Int32.Parse(values[1]); break;
                    case "NY": _product.Mapping.NY = Int32.Parse(values[1]); break;
                    case "TARGETS": State = StatesEnum.MAPPING_OK; break;
                }
            }
            catch (Exception e)
            {
                // Any parse error, including a missing column 1, is rethrown with the original
                // exception text.
                throw new FileReaderException(String.Format("MAPPING information could not be parsed. {0}", e));
            }

        }

    }
}
