/*
 * Keeps a byte-per-address image of an encoder chip's OTP memory in MemoryEntries, plus a table of
 * RAM parameter entries, and converts between them and three EncoderConfiguration objects (first
 * choice, OTP, RAM). UpdateConfigurations decodes the image into those configurations through
 * EncoderManager lookups for this chip. The Create*Script methods work the other way: they write
 * configuration values back into the entries and return ordered (address, value) pairs. A byte of
 * 0xFF counts as unprogrammed; checkOTPRangeUnwritten uses this to set the CanWrite flags.
 * MemoryEntries must already hold every address a method reads, since most lookups index it
 * directly and throw on a missing key.
 */
using System;
using System.Collections.Generic;
using Quanorix.API.Definitions;
using Quanorix.API.Hardware;
using Quanorix.API.Exceptions;

namespace Quanorix.API.Product
{
    public class MemoryMapping : DataBlob
    {
        /// <summary>
        /// Byte addresses used to index the memory image. OTP_* and RANGE_OTP_* are keys into
        /// MemoryEntries; PARAM_* and RANGE_PARAM_* are RAM parameter addresses. The fields are
        /// static, so every MemoryMapping shares them.
        /// </summary>
        public class Addressing
        {
            #region zone 2 lock
            public static ushort OTP_ZONE_2_LOCK = 549;
            #endregion
            #region second choice enable bit
            /// <summary>
            /// SecondChoiceEnableBit reads bit 7 of this byte, and a clear bit means enabled. The
            /// address is also position 1 of RANGE_OTP_CORE, where CreateCoreScript clears that
            /// bit.
            /// </summary>
            public static ushort OTP_SC_ENABLE_BIT = 937;
            #endregion
            #region Orientations

            /// <summary>
            /// Each orientation is split over a pair of bytes; _decodeOrientation keeps only the
            /// low two bits of each.
            /// </summary>
            public static ushort PARAM_ORIENTATION_BYTE1 = 7;
            public static ushort PARAM_ORIENTATION_BYTE2 = 8;
            public static ushort OTP_FC_ORIENTATION_BYTE1 = 527;
            public static ushort OTP_FC_ORIENTATION_BYTE2 = 528;
            public static ushort OTP_SC_ORIENTATION_BYTE1 = 941;
            public static ushort OTP_SC_ORIENTATION_BYTE2 = 942;
            #endregion
            #region Fastest Rotation
            public static ushort PARAM_MAX_SPEED = 4;
            public static ushort OTP_SC_MAX_SPEED = 938;
            public static ushort OTP_FC_MAX_SPEED_MSB = 522; //FC_SPEED_LIMIT_INITIAL_MSB
            public static ushort OTP_FC_MAX_SPEED_LSB = 523; //FC_SPEED_LIMIT_INITIAL_LSB
            #endregion
            #region Resolution
            public static ushort PARAM_INTERPOLATION = 20; //RES_INITIAL
            public static ushort OTP_SC_INTERPOLATION = 975; //BES_INITIAL
            public static ushort OTP_FC_INTERPOLATION = 535; //DOME_RES_INITIAL==535 
            #endregion
            #region Voltage
            public static ushort OTP_SC_VOLTAGE_OPT = 1005;

            #endregion
            #region Core Parameter Ranges
            /// <summary>
            /// Positions in both core ranges match the 12-byte array from
            /// DecodeConfigurationShadowData, because CreateCoreScript writes shadow byte i to
            /// address i of the range. Reordering an array changes which byte lands where. The OTP
            /// range has only 10 entries, so shadow bytes 10 and 11 reach only RAM addresses 17 and
            /// 18.
            /// </summary>
            public static ushort[] RANGE_PARAM_CORE = { 2, 3, 4, 5, 6, 7, 8, 9, 19, 20, 17, 18 };
            public static ushort[] RANGE_OTP_CORE = { 936, 937, 938, 939, 940, 941, 942, 943, 974, 975 };
            #endregion
            #region LUT
            public static ushort OTP_LUT_OPTION = 1006;
            /// <summary>
            /// The RAM LUT covers 256 words at 0x100..0x1FF; the OTP LUT covers 384 bytes at
            /// 550..933.
            /// </summary>
            public static ushort RAM_LUT_START = 0x100;
            public static ushort RAM_LUT_LENGTH = 256; //words
            public static ushort OTP_LUT_START = 550;
            public static ushort OTP_LUT_LENGTH = 384; //bytes
            #endregion
            #region Serial Number
            /// <summary>
            /// The full range is SN1, SN2 and SN3 in that order. UpdateSNConfiguration and
            /// CreateSNScript both depend on it to map serial-number bytes 0-1, 2-3 and 4-5 to the
            /// three parts.
            /// </summary>
            public static ushort[] RANGE_OTP_SERIAL_NUMBER = { 990, 991, 967, 968, 969, 970 };
            public static ushort[] RANGE_OTP_SN1 = { 990, 991 };
            public static ushort[] RANGE_OTP_SN2 = { 967, 968 };
            public static ushort[] RANGE_OTP_SN3 = { 969, 970 };
            #endregion
            #region RANGE OTP TAPS
            /// <summary>
            /// Six tap bytes per voltage; the orientation overload of TapsPresent picks a pair of
            /// them by index.
            /// </summary>
            public static ushort[] RANGE_OTP_3V_TAPS = { 0x3E7, 0x3E8, 0x3E9, 0x3EA, 0x3EB, 0x3EC }; // 999-1004
            public static ushort[] RANGE_OTP_5V_TAPS = { 0x3C1, 0x3C2, 0x3C3, 0x3C4, 0x3C5, 0x3C6 }; //961-966
            #endregion
        }
        #region private members
        /// <summary>
        /// Passed to every EncoderManager option lookup so that codes resolve for this chip.
        /// </summary>
        private int _chipIndex;
        /// <summary>
        /// Each configuration object is created once here; the Update methods change its Core, LUT
        /// and SN members in place.
        /// </summary>
        private EncoderConfiguration _fcConfig = new EncoderConfiguration(ConfigurationLocation.FIRST_CHOICE);
        private EncoderConfiguration _otpConfig = new EncoderConfiguration(ConfigurationLocation.OTP);
        private EncoderConfiguration _ramConfig = new EncoderConfiguration(ConfigurationLocation.RAM);
        #endregion

        #region public properties
        public EncoderConfiguration ConfigurationFirstChoice { get { return _fcConfig; } private set { ChangeProperty(ref _fcConfig, value); } }
        public EncoderConfiguration ConfigurationOTP { get { return _otpConfig; } private set { ChangeProperty(ref _otpConfig, value); } }
        public EncoderConfiguration ConfigurationRAM { get { return _ramConfig; } private set { ChangeProperty(ref _ramConfig, value); } }

        /// <summary>
        /// The OTP image, keyed by OTP address, as Copy and CreateDumpString show. RAMConfigEntries
        /// holds the RAM core parameters that the constructor seeds.
        /// </summary>
        public Dictionary<ushort, MemoryEntry> MemoryEntries { get; set; } = new Dictionary<ushort, MemoryEntry>();
        public Dictionary<ushort, MemoryEntry> RAMConfigEntries { get; set; } = new Dictionary<ushort, MemoryEntry>();
        /// <summary>
        /// True only when address 937 exists and its bit 7 is clear. For example, 0x7F gives true
        /// and 0xFF gives false.
        /// </summary>
        public bool SecondChoiceEnableBit { get { return MemoryEntries != null && MemoryEntries.ContainsKey(Addressing.OTP_SC_ENABLE_BIT) && ((MemoryEntries[Addressing.OTP_SC_ENABLE_BIT].Data & 0x80) == 0); } }

        /// <summary>
        /// Returns the 4-bit code decoded from 527/528, or -1 in two cases: either byte is missing,
        /// or the code is 0b1111 while second choice is not enabled. The check uses the
        /// second-choice bit even for the first-choice value.
        /// </summary>
        private Int32 FirstChoiceCoilMode
        {
            get
            {
                if (MemoryEntries != null && MemoryEntries.ContainsKey(Addressing.OTP_FC_ORIENTATION_BYTE2) && MemoryEntries.ContainsKey(Addressing.OTP_FC_ORIENTATION_BYTE1))
                {
                    var ret = _decodeOrientation(MemoryEntries[Addressing.OTP_FC_ORIENTATION_BYTE1].Data, MemoryEntries[Addressing.OTP_FC_ORIENTATION_BYTE2].Data);
                    if (ret == 0b1111 && !SecondChoiceEnableBit)
                        return -1;
                    return ret;
                }
                else return -1;
            }
        }

        /// <summary>
        /// Applies the same rule as FirstChoiceCoilMode to bytes 941/942.
        /// </summary>
        private int SecondChoiceCoilMode
        {
            get
            {
                if (MemoryEntries != null && MemoryEntries.ContainsKey(Addressing.OTP_SC_ORIENTATION_BYTE2) && MemoryEntries.ContainsKey(Addressing.OTP_SC_ORIENTATION_BYTE1))
                {
                    var ret = _decodeOrientation(MemoryEntries[Addressing.OTP_SC_ORIENTATION_BYTE1].Data, MemoryEntries[Addressing.OTP_SC_ORIENTATION_BYTE2].Data);
                    if (ret == 0b1111 && !SecondChoiceEnableBit)
                        return -1;
                    return ret;
                }
                else return -1;
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Seeds one RAM entry for each address in RANGE_PARAM_CORE, so every lookup
        /// CreateCoreScript makes by range position finds an entry.
        /// </summary>
        public MemoryMapping(int chipIndex)
        {
            _chipIndex = chipIndex;

            RAMConfigEntries.Add(2, new MemoryEntry("", 65535, 2, 255, 255));
            RAMConfigEntries.Add(3, new MemoryEntry("", 65535, 3, 255, 255));
            RAMConfigEntries.Add(4, new MemoryEntry("MaxSpeed", 65535, 4, 255, 255));
            RAMConfigEntries.Add(5, new MemoryEntry("", 65535, 5, 255, 255));
            RAMConfigEntries.Add(6, new MemoryEntry("AbiCtrl", 65535, 6, 255, 255));
            RAMConfigEntries.Add(7, new MemoryEntry("Orientation1", 65535, 7, 255, 255));
            RAMConfigEntries.Add(8, new MemoryEntry("Orientation2", 65535, 8, 255, 255));
            RAMConfigEntries.Add(9, new MemoryEntry("", 65535, 9, 255, 255));
            RAMConfigEntries.Add(19, new MemoryEntry("", 65535, 19, 255, 255));
            RAMConfigEntries.Add(20, new MemoryEntry("Interpolation", 65535, 20, 255, 255));
            RAMConfigEntries.Add(17, new MemoryEntry("ABIndexMSB", 65535, 17, 255, 255));
            RAMConfigEntries.Add(18, new MemoryEntry("ABIndexLSB", 65535, 18, 255, 255));

        }

        /// <summary>
        /// Only MemoryEntries is copied, entry by entry, re-keyed by each copy's OTPAddress. The
        /// new instance's RAM table and configurations come fresh from the constructor. Two entries
        /// sharing an OTPAddress make Add throw.
        /// </summary>
        public MemoryMapping Copy()
        {
            MemoryMapping copy = new MemoryMapping(_chipIndex);
            copy.MemoryEntries = new Dictionary<ushort, MemoryEntry>();
            foreach (var entry in MemoryEntries.Values)
            {
                var entryCopy = entry.Copy();
                copy.MemoryEntries.Add(entryCopy.OTPAddress, entryCopy);
            }
            return copy;
        }

        public byte[] GetLUTData()
        {
            List<byte> bytes = new List<byte>();
            // Reads the OTP_LUT_LENGTH addresses 550..933.
            for (ushort i = Addressing.OTP_LUT_START; i < Addressing.OTP_LUT_START + Addressing.OTP_LUT_LENGTH; i++)
            {
                // Missing addresses are skipped rather than failing here, so a gap shows up as a
                // short count in the check below.
                if (MemoryEntries.ContainsKey(i))
                    bytes.Add(MemoryEntries[i].Data);
            }
            // The count is compared with HIDCommunication.ADDR_OTP_LUT_LENGTH, not with
            // Addressing.OTP_LUT_LENGTH.
            if (bytes.Count == Communication.HIDCommunication.ADDR_OTP_LUT_LENGTH)
            {
                return bytes.ToArray();
            }
            else
                throw new Exception("LUT not fully defined in memory map.");
        }

        /// <summary>
        /// Get encoder orientation code
        /// </summary>
        /// <param name="loc">Location of configuration to describe</param>
        /// <returns></returns>
        /// <exception cref="InvalidConfigurationLocationException">Location is neither OTP nor first choice</exception>
        public byte GetEncoderOrientation(ConfigurationLocation loc)
        {
            // OTP reports the second-choice orientation. A -1 from the coil-mode properties
            // becomes 255 through the byte cast.
            switch (loc)
            {
                case ConfigurationLocation.OTP:
                    return (byte)SecondChoiceCoilMode;
                case ConfigurationLocation.FIRST_CHOICE:
                    return (byte)FirstChoiceCoilMode;
                default:
                    throw new InvalidConfigurationLocationException("Invalid location for encoder orientation, may only be read from OTP, DEFAULT_OTP");
            }

        }

        /// <summary>
        /// Puts the low two bits of b2 into bits 3-2 and the low two bits of b1 into bits 1-0. For
        /// example, b1=0x02 and b2=0x01 give (1&lt;&lt;2)|2 = 6, while two 0xFF bytes give 0b1111.
        /// </summary>
        private byte _decodeOrientation(byte b1, byte b2)
        {
            return (byte)((((b2 & 3) << 2) | (b1 & 3)) & 15);
        }
        #endregion
        #region Decode Shadow
        /// <summary>
        /// Packs fields from fixed OTP addresses into a 12-byte shadow array whose positions follow
        /// the core ranges. Any missing address throws KeyNotFoundException.
        /// </summary>
        public byte[] DecodeConfigurationShadowData()
        {
            byte[] data = new byte[12];
            byte b = 0;
            // Bits 3-6 take the low nibble of 538 and bits 0-2 the low three bits of 537. For
            // example, 538=0x05 and 537=0x0E give 0x28|0x06 = 0x2E.
            b |= (byte)((MemoryEntries[538].Data & 0xf) << 3);
            b |= (byte)(MemoryEntries[537].Data & 7);
            data[0] = b;
            b = 0;
            b |= (byte)((MemoryEntries[526].Data & 7) << 4);
            b |= (byte)(MemoryEntries[524].Data & 15);
            data[1] = b;

            // Positions 2, 5 and 6 stay 0; CreateCoreScript overwrites exactly those positions
            // with max-speed and orientation bytes.
            b = 0;
            b |= (byte)((MemoryEntries[536].Data & 0xf) << 4);
            b |= (byte)((MemoryEntries[530].Data & 30) >> 1);
            data[3] = b;
            b = MemoryEntries[534].Data;
            data[4] = b;
            b = 0;
            // Byte 521 keeps its high nibble in place, and bits 1-4 of 539 shift down into bits
            // 0-3.
            b |= (byte)(MemoryEntries[521].Data & 0xf0);
            b |= (byte)((MemoryEntries[539].Data & 30) >> 1);
            data[7] = b;
            b = MemoryEntries[542].Data;
            data[8] = b;
            b = 0;
            b |= (byte)(MemoryEntries[535].Data & 0xf);
            data[9] = b;


            // Bytes 972 and 973 are copied whole into positions 10 and 11.
            b = 0;
            b |= (MemoryEntries[972].Data);
            data[10] = b;

            b = 0;
            b |= (MemoryEntries[973].Data);
            data[11] = b;


            return data;
        }
        #endregion

        /// <summary>
        /// Update all Configurations from memory
        /// </summary>
        public void UpdateConfigurations()
        {
            // Core runs first, then LUT, then SN. GetLUTData and the SN lookups throw on
            // incomplete data, so a failure stops the remaining updates.
            UpdateCoreConfigurations();
            UpdateLUTConfiguration();
            UpdateSNConfiguration();
        }

        /// <summary>
        /// Update core configuration from memory map
        /// </summary>
        public void UpdateCoreConfigurations()
        {
            // When the coil mode is -1, 255 is passed to the lookup.
            ConfigurationFirstChoice.Core.Orientation = EncoderManager.Instance.GetOrientationOption((byte)FirstChoiceCoilMode, _chipIndex);

            // Keeps the low six bits of the MSB, shifts them up two places and sets bits 0-1. For
            // example, 0x15 gives 0x54|0x03 = 0x57.
            byte b = (byte)((((MemoryEntries[MemoryMapping.Addressing.OTP_FC_MAX_SPEED_MSB].Data) & 0b111111) << 2) | (0b00000011));
            ConfigurationFirstChoice.Core.MaxSpeed = EncoderManager.Instance.GetMaxSpeedOption(b, _chipIndex);

            var res = MemoryEntries[MemoryMapping.Addressing.OTP_FC_INTERPOLATION].Data;
            ConfigurationFirstChoice.Core.Resolution = EncoderManager.Instance.GetResolutionOption(res, _chipIndex);

            ConfigurationFirstChoice.Core.ShadowData = DecodeConfigurationShadowData();

            // Second-choice fields are filled only while the enable bit is set; otherwise they are
            // nulled, so callers must handle null options.
            if (SecondChoiceEnableBit)
            {
                ConfigurationOTP.Core.Orientation = EncoderManager.Instance.GetOrientationOption((byte)SecondChoiceCoilMode, _chipIndex);
                var speedOtp = MemoryEntries[MemoryMapping.Addressing.OTP_SC_MAX_SPEED].Data;
                ConfigurationOTP.Core.MaxSpeed = EncoderManager.Instance.GetMaxSpeedOption(speedOtp, _chipIndex);
                var interpolation = MemoryEntries[MemoryMapping.Addressing.OTP_SC_INTERPOLATION].Data;
                ConfigurationOTP.Core.Resolution = EncoderManager.Instance.GetResolutionOption(interpolation, _chipIndex);
                var voltage = MemoryEntries[MemoryMapping.Addressing.OTP_SC_VOLTAGE_OPT].Data;
                ConfigurationOTP.Core.Voltage = EncoderManager.Instance.GetVoltageOption(voltage, _chipIndex);
            }
            else
            {
                ConfigurationOTP.Core.Orientation = null;
                ConfigurationOTP.Core.MaxSpeed = null;
                ConfigurationOTP.Core.Resolution = null;
                ConfigurationOTP.Core.Voltage = null;
            }
            // Each call returns a new array, so the three configurations hold independent shadow
            // copies.
            ConfigurationOTP.Core.ShadowData = DecodeConfigurationShadowData();


            //is core empty?
            ConfigurationOTP.Core.CanWrite = checkOTPRangeUnwritten(Addressing.RANGE_OTP_CORE);
            ConfigurationRAM.Core.ShadowData = DecodeConfigurationShadowData();
        }

        /// <summary>
        /// True when the byte at 549 is 0. It throws if that address is missing.
        /// </summary>
        public bool Zone2Lock { get { return MemoryEntries[MemoryMapping.Addressing.OTP_ZONE_2_LOCK].Data == 0; } }

        /// <summary>
        /// Returns true if any tap of the given voltage has been programmed in the OTP
        /// </summary>
        public bool TapsPresent(VoltageOption voltage)
        {
            // Returns true, not false, when the map is empty or no voltage is given.
            if (MemoryEntries.Count > 0 && voltage != null)
            {
                ushort[] taps;
                // Code 0x33 selects the 3V tap list; any other code selects the 5V list.
                if (voltage.Code == 0x33)
                    taps = Addressing.RANGE_OTP_3V_TAPS;
                else
                    taps = Addressing.RANGE_OTP_5V_TAPS;
                bool present = false;
                foreach (ushort a in taps)
                    present |= MemoryEntries[a].Data != 0xFF;
                return present;
            }
            return true;
        }

        /// <summary>
        /// Returns true if any tap belonging to the given orientation (and voltage, or both voltages if none) has been programmed in the OTP
        /// </summary>
        public bool TapsPresent(OrientationOption orientation, VoltageOption voltage = null)
        {
            // Returns true when the map is empty or the orientation is null.
            if (MemoryEntries.Count > 0 && orientation != null)
            {
                int[] tapIndices = new int[2];
                // Orientation codes pair up onto tap indices; for example, code 8 checks taps 2
                // and 3. Any other code leaves both indices at 0.
                switch (orientation.Code)
                {
                    case 0:
                    case 10:
                        tapIndices[0] = 0;
                        tapIndices[1] = 1;
                        break;
                    case 2:
                    case 8:
                        tapIndices[0] = 2;
                        tapIndices[1] = 3;
                        break;
                    case 4:
                    case 6:
                        tapIndices[0] = 4;
                        tapIndices[1] = 5;
                        break;
                }
                List<ushort> addresses = new List<ushort>();
                // A null voltage checks both lists (four addresses). Only codes 0x33 and 0x50 add
                // addresses, so any other code yields an empty list and false.
                if (voltage == null || voltage.Code == 0x33)
                {
                    for (int i = 0; i < 2; i++)
                        addresses.Add(Addressing.RANGE_OTP_3V_TAPS[tapIndices[i]]);
                }
                if (voltage == null || voltage.Code == 0x50)
                {
                    for (int i = 0; i < 2; i++)
                        addresses.Add(Addressing.RANGE_OTP_5V_TAPS[tapIndices[i]]);
                }
                bool present = false;
                foreach (ushort a in addresses)
                    present |= MemoryEntries[a].Data != 0xFF;
                return present;
            }
            return true;
        }

        /// <summary>
        /// Update LUT Configuration from memory map
        /// </summary>
        public void UpdateLUTConfiguration()
        {

            // Throws before the option or CanWrite are set if the LUT bytes are incomplete.
            ConfigurationOTP.LUT.FromOTPDataArray(GetLUTData());

            ConfigurationOTP.LUT.LUTOption = EncoderManager.Instance.GetLUTOption(MemoryEntries[MemoryMapping.Addressing.OTP_LUT_OPTION].Data, _chipIndex);

            //check if writeable
            UInt16[] _lutAddresses = new UInt16[Addressing.OTP_LUT_LENGTH];
            for (UInt16 i = 0; i < Addressing.OTP_LUT_LENGTH; i++)
                _lutAddresses[i] = (UInt16)(Addressing.OTP_LUT_START + i);
            // The LUT is writable only if all 384 bytes from 550 to 933 still read 0xFF.
            ConfigurationOTP.LUT.CanWrite = checkOTPRangeUnwritten(_lutAddresses);
            // On a partly programmed LUT, an option code of 0xFF is shown as LUTOption.Undefined.
            if (!ConfigurationOTP.LUT.CanWrite)
                if (ConfigurationOTP?.LUT?.LUTOption?.Code == 0xFF)
                    ConfigurationOTP.LUT.LUTOption = LUTOption.Undefined;

        }

        /// <summary>
        /// Update SN configuration from memory map
        /// </summary>
        public void UpdateSNConfiguration()
        {
            // Reads the six bytes in RANGE_OTP_SERIAL_NUMBER order, which is SN1, SN2, SN3.
            byte[] snData = new byte[Addressing.RANGE_OTP_SERIAL_NUMBER.Length];
            for (int i = 0; i < Addressing.RANGE_OTP_SERIAL_NUMBER.Length; i++)
            {
                snData[i] = MemoryEntries[Addressing.RANGE_OTP_SERIAL_NUMBER[i]].Data;
            }
            SerialNumber sn = new SerialNumber(ConfigurationLocation.OTP, snData);
            ConfigurationOTP.SN.CopyFrom(sn);

            //check range of equivalency of SN in OTP
            ConfigurationOTP.SN.CanWrite = checkOTPRangeUnwritten(Addressing.RANGE_OTP_SERIAL_NUMBER);
            // The per-part flags let CreateSNScript write only the parts that are still blank.
            ConfigurationOTP.SN.CanWriteSN1 = checkOTPRangeUnwritten(Addressing.RANGE_OTP_SN1);
            ConfigurationOTP.SN.CanWriteSN2 = checkOTPRangeUnwritten(Addressing.RANGE_OTP_SN2);
            ConfigurationOTP.SN.CanWriteSN3 = checkOTPRangeUnwritten(Addressing.RANGE_OTP_SN3);
        }

        /// <summary>
        /// Writes the configuration for loc into the entry table and returns (address, value) pairs
        /// in core-range order. RAM and OTP both need ShadowData, MaxSpeed, Orientation and
        /// Resolution set; any other location returns an empty array.
        /// </summary>
        public Tuple<UInt16, Byte>[] CreateCoreScript(ConfigurationLocation loc)
        {
            UInt16[] addr = null;
            Dictionary<UInt16, MemoryEntry> data = new Dictionary<UInt16, MemoryEntry>();
            List<Tuple<UInt16, Byte>> tups = new List<Tuple<UInt16, Byte>>();

            switch (loc)
            {
                case ConfigurationLocation.RAM:
                    addr = Addressing.RANGE_PARAM_CORE;
                    data = RAMConfigEntries;
                    // Saves bit 7 of address 2, the AbiCtrl byte and both index bytes before the
                    // positional overwrite below replaces them.
                    byte dir = (byte)(data[addr[0]].RAMData & 0x80);
                    byte abiCtrl = data[addr[4]].RAMData;
                    byte indexMsb = data[addr[10]].RAMData;
                    byte indexLsb = data[addr[11]].RAMData;

                    // Copies shadow byte i to range address i for all 12 positions.
                    for (int i = 0; i < addr.Length; i++)
                        data[addr[i]].RAMData = ConfigurationRAM.Core.ShadowData[i];
                    // Restores the saved bit 7 on address 2 and clears bit 7 on address 3.
                    data[addr[0]].RAMData = (byte)(dir | data[addr[0]].RAMData);
                    data[addr[1]].RAMData = (byte)(data[addr[1]].RAMData & 0x7f);
                    data[addr[2]].RAMData = (byte)ConfigurationRAM.Core.MaxSpeed.Code;
                    // The result keeps only the bits set in both the old AbiCtrl byte and the new
                    // shadow byte at position 4.
                    data[addr[4]].RAMData = (byte)(abiCtrl & RAMConfigEntries[addr[4]].RAMData);
                    // Orientation bytes are stored in reverse order: element 1 goes to address 7
                    // and element 0 to address 8.
                    byte[] coilCode = ConfigurationRAM.Core.GetOrientationData(this, (byte)ConfigurationRAM.Core.Orientation.Code);
                    data[addr[5]].RAMData = coilCode[1];
                    data[addr[6]].RAMData = coilCode[0];

                    data[addr[9]].RAMData = (byte)(ConfigurationRAM.Core.Resolution.Code);
                    //enable bits 17 / 18 only if they were programmed
                    if (indexMsb != 0xFF || indexLsb != 0xFF)
                    {
                        // Otherwise addresses 17 and 18 keep shadow bytes 10 and 11, which come
                        // from OTP 972 and 973.
                        data[addr[10]].RAMData = (indexMsb);
                        data[addr[11]].RAMData = indexLsb;
                    }

                    foreach (UInt16 a in addr)
                        tups.Add(new Tuple<UInt16, Byte>(data[a].RAMAddress, data[a].RAMData));


                    break;
                case ConfigurationLocation.OTP:
                    addr = Addressing.RANGE_OTP_CORE;
                    data = MemoryEntries;
                    // OTP path: only bit 7 of 936 survives the overwrite; there is no saved
                    // AbiCtrl or index step here.
                    byte ndir = (byte)(data[addr[0]].Data & 0x80);

                    for (int i = 0; i < addr.Length; i++)
                        data[addr[i]].Data = ConfigurationOTP.Core.ShadowData[i];
                    data[addr[0]].Data = (byte)(ndir | data[addr[0]].Data);
                    // Clearing bit 7 of 937 makes SecondChoiceEnableBit read true once these
                    // entries are stored.
                    data[addr[1]].Data = (byte)(data[addr[1]].Data & 0x7f);
                    data[addr[2]].Data = (byte)ConfigurationOTP.Core.MaxSpeed.Code;

                    byte[] coilData = ConfigurationOTP.Core.GetOrientationData(this, (byte)ConfigurationOTP.Core.Orientation.Code);
                    data[addr[5]].Data = coilData[1];
                    data[addr[6]].Data = coilData[0];

                    data[addr[9]].Data = (byte)(ConfigurationOTP.Core.Resolution.Code);

                    // MemoryEntries now holds the new core bytes, even if the voltage check below
                    // throws.
                    foreach (UInt16 a in addr)
                        tups.Add(new Tuple<UInt16, Byte>(data[a].OTPAddress, data[a].Data));

                    //voltage byte
                    if (MemoryEntries[Addressing.OTP_SC_VOLTAGE_OPT].Data == 0xFF)
                    {
                        data[Addressing.OTP_SC_VOLTAGE_OPT].Data = (byte)(ConfigurationOTP.Core.Voltage.Code);
                        tups.Add(new Tuple<ushort, byte>(Addressing.OTP_SC_VOLTAGE_OPT, data[Addressing.OTP_SC_VOLTAGE_OPT].Data));
                    }
                    else if (MemoryEntries[Addressing.OTP_SC_VOLTAGE_OPT].Data != (byte)ConfigurationOTP.Core.Voltage.Code)
                        throw new OTPMemoryHasAlreadyBeenWrittenException($"Can not program the Voltage {ConfigurationOTP.Core.Voltage.Option} in the OTP since it already contains a different value. OTP programming canceled.");

                    break;
                default:

                    break;
            }
            return tups.ToArray();
        }

        /// <summary>
        /// Returns (address, value) pairs for the LUT at loc; any location other than RAM or OTP
        /// gives an empty array.
        /// </summary>
        public Tuple<UInt16, UInt16>[] CreateLUTScript(ConfigurationLocation loc)
        {
            List<Tuple<UInt16, UInt16>> tups = new List<Tuple<ushort, ushort>>();
            switch (loc)
            {
                case ConfigurationLocation.RAM:
                    for (int i = 0; i < Addressing.RAM_LUT_LENGTH; i++)
                    {
                        // Requires ConfigurationRAM.LUT.Entries to hold at least 256 entries.
                        tups.Add(new Tuple<UInt16, UInt16>((UInt16)(Addressing.RAM_LUT_START + i), ConfigurationRAM.LUT.Entries[i].HexValue));
                    }
                    break;
                case ConfigurationLocation.OTP:
                    // Writes all 384 OTP LUT bytes into MemoryEntries and widens each value to
                    // UInt16 for the pair.
                    var vs = ConfigurationOTP.LUT.ToOTPDataArray();
                    for (int i = 0; i < Addressing.OTP_LUT_LENGTH; i++)
                    {
                        MemoryEntries[(UInt16)(Addressing.OTP_LUT_START + i)].Data = vs[i];
                        tups.Add(new Tuple<UInt16, UInt16>((UInt16)(Addressing.OTP_LUT_START + i), (UInt16)MemoryEntries[(UInt16)(Addressing.OTP_LUT_START + i)].Data));
                    }
                    // The option byte at 1006 is appended only when a LUT option is set.
                    if (ConfigurationOTP.LUT.LUTOption != null)
                    {
                        MemoryEntries[Addressing.OTP_LUT_OPTION].Data = (byte)ConfigurationOTP.LUT.LUTOption.Code;
                        tups.Add(new Tuple<ushort, ushort>(Addressing.OTP_LUT_OPTION, (UInt16)MemoryEntries[Addressing.OTP_LUT_OPTION].Data));
                    }
                    break;
                default:
                    break;
            }
            return tups.ToArray();
        }

        /// <summary>
        /// For each serial-number part, a writable part is written and emitted, and an
        /// already-written part is compared with the requested bytes instead. For example, if SN1
        /// already matches and SN2/SN3 are blank, only pairs for 967..970 come back.
        /// </summary>
        public Tuple<ushort, byte>[] CreateSNScript()
        {
            List<Tuple<ushort, byte>> tups = new List<Tuple<ushort, byte>>();
            byte[] sn = ConfigurationOTP.SN.ToArray();

            bool testSame = true;
            if (ConfigurationOTP.SN.CanWriteSN1)
            {
                for (int i = 0; i < Addressing.RANGE_OTP_SN1.Length; i++)
                {
                    MemoryEntries[Addressing.RANGE_OTP_SN1[i]].Data = sn[i];
                    tups.Add(new Tuple<UInt16, Byte>(Addressing.RANGE_OTP_SN1[i], MemoryEntries[Addressing.RANGE_OTP_SN1[i]].Data));
                }
            }
            else
            {
                for (int i = 0; i < Addressing.RANGE_OTP_SN1.Length; i++)
                {
                    testSame &= (MemoryEntries[Addressing.RANGE_OTP_SN1[i]].Data == sn[i]);
                }
            }
            if (ConfigurationOTP.SN.CanWriteSN2)
            {
                for (int i = 0; i < Addressing.RANGE_OTP_SN2.Length; i++)
                {
                    MemoryEntries[Addressing.RANGE_OTP_SN2[i]].Data = sn[i + Addressing.RANGE_OTP_SN1.Length];
                    tups.Add(new Tuple<UInt16, Byte>(Addressing.RANGE_OTP_SN2[i], MemoryEntries[Addressing.RANGE_OTP_SN2[i]].Data));
                }
            }else
            {
                for (int i = 0; i < Addressing.RANGE_OTP_SN2.Length; i++)
                {
                    testSame &= (MemoryEntries[Addressing.RANGE_OTP_SN2[i]].Data == sn[i + Addressing.RANGE_OTP_SN1.Length]);
                }
            }
            if (ConfigurationOTP.SN.CanWriteSN3)
            {
                for (int i = 0; i < Addressing.RANGE_OTP_SN3.Length; i++)
                {
                    MemoryEntries[Addressing.RANGE_OTP_SN3[i]].Data = sn[i + Addressing.RANGE_OTP_SN1.Length + Addressing.RANGE_OTP_SN2.Length];
                    tups.Add(new Tuple<UInt16, Byte>(Addressing.RANGE_OTP_SN3[i], MemoryEntries[Addressing.RANGE_OTP_SN3[i]].Data));
                }
            }
            else
            {
                for (int i = 0; i < Addressing.RANGE_OTP_SN3.Length; i++)
                {
                    testSame &= (MemoryEntries[Addressing.RANGE_OTP_SN3[i]].Data == sn[i + Addressing.RANGE_OTP_SN1.Length + Addressing.RANGE_OTP_SN2.Length]);
                }
            }

            // Mismatches are collected over all three parts before throwing, so by then any
            // writable parts have already been updated in MemoryEntries.
            if (!testSame)
                throw new OTPMemoryHasAlreadyBeenWrittenException($"The serial number was already partially written in the OTP with a different content. OTP programming of the serial number canceled.");

            return tups.ToArray();
        }

        /// <summary>
        /// Returns true if all OTP memory words referenced by addresses have no bits that have been programmed
        /// </summary>
        /// <param name="addresses"></param>
        /// <returns></returns>
        private bool checkOTPRangeUnwritten(UInt16[] addresses)
        {
            byte b = 0;
            for (int i = 0; i < addresses.Length; i++)
            {
                // ORs together the complement of every byte, so the result is zero only if each
                // byte is 0xFF. For example, one byte of 0xFE adds 0x01 and gives false. An empty
                // array gives true, and a missing address throws.
                b |= (byte)~MemoryEntries[addresses[i]].Data;
            }
            return b == 0;
        }

        /// <summary>
        /// Writes one line per entry in dictionary order, such as address 550 with data 0xAB giving
        /// "0x0226\t0xAB".
        /// </summary>
        public string CreateDumpString()
        {
            string s = string.Empty;
            foreach (MemoryEntry m in MemoryEntries.Values)
            {
                s += "0x" + m.OTPAddress.ToString("X4") + "\t" + "0x" + m.Data.ToString("X2") + "\n";
            }
            return s;
        }

    }
}
