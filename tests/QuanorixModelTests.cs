using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using galverex.Serialization.ParameterNodes;
using Quanorix.API.Database;
using Quanorix.API.Definitions;
using Quanorix.API.FileImport;
using Quanorix.API.FileWriter;
using Quanorix.API.Hardware;
using Quanorix.API.Linearisation;
using Quanorix.API.Product;
using Quanorix.API.Results;
using Quanorix.API.Test;
using Xunit;

namespace ProofsAndAlgorithms.Tests
{
    /// <summary>
    /// Quanorix product, limit and memory files, memory decoding and scripts, codes and the CSV
    /// writers, on the sample files in data/quanorix.
    /// </summary>
    [Collection("Quanorix singletons")]
    public class QuanorixModelTests : IDisposable
    {
        /// <summary>
        /// One folder per test instance; Dispose removes it together with the database inside.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "qmodel-" + Guid.NewGuid().ToString("N"));

        public QuanorixModelTests()
        {
            Directory.CreateDirectory(_dir);
            ProductDatabase.CreateFile(Path.Combine(_dir, "products.sqlite"));
            ProductDatabase.Instance.FilePath = Path.Combine(_dir, "products.sqlite");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static string Data(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "quanorix", name);

        /// <summary>
        /// The two-chip sample product with each chip's memory map from the two-chip memory file,
        /// made the active product.
        /// </summary>
        private static Product LoadTwoChipProduct()
        {
            var product = new ProductFileReader().Read(Data("product_2chip.prod"));
            foreach (var chip in product.Chips)
                chip.MemoryMap = new MemoryFileReader().Read(Data("memory_2chip.mem"), chip.ChipIndex);
            EncoderManager.Instance.ActiveProduct = product;
            return product;
        }

        [Fact]
        public void ProductFileIsReadIntoProduct()
        {
            var product = new ProductFileReader().Read(Data("product_2chip.prod"));

            Assert.Equal(("PO_5678-IT", ChipVersion.V4A, 2), (product.Name, product.ChipVersion, product.Chips.Count));
            var options = product.Chips[1].ConfigurationOptions;
            Assert.Equal(new[] { 4, 2, 2, 3, 2 }, new[] { ConfigurationEnum.A, ConfigurationEnum.BB, ConfigurationEnum.CC, ConfigurationEnum.D, ConfigurationEnum.E }.Select(c => options[c].Count));
            var fast = (MaxSpeedOption)options[ConfigurationEnum.BB][0];
            Assert.Equal((0x17, 5, "fast", 12, 2000.0), (fast.Code, fast.Option, fast.Description, fast.MaxCC, fast.MaxFreqency));
            Assert.Equal(16, ((ResolutionOption)options[ConfigurationEnum.CC][1]).CPP);
            Assert.Equal(3.3, ((VoltageOption)options[ConfigurationEnum.E][1]).Voltage);
            Assert.Equal(0x0009, product.Chips[1].Constants[Product.ConstantsEnum.ENC_TYPE]);
            // Constants are kept per chip and read as numbers from hex text.
            Assert.Equal(0x07D0, product.Chips[0].Constants[Product.ConstantsEnum.FREQUENCY]);
            var m = product.Mapping;
            Assert.Equal((1.5, 2.25, 0.5, 10.0, 12.5, 4, 3), (m.X, m.Y, m.Z, m.DX, m.DY, m.NX, m.NY));
            Assert.Equal(new[] { "Scale20um", "Wheel500" }, product.Targets.Select(t => t.Name));
        }

        [Fact]
        public void MalformedProductLineIsReported()
        {
            var path = Path.Combine(_dir, "bad.prod");
            // The ENC_TYPE line loses one value, and the error must name the constant.
            File.WriteAllText(path, File.ReadAllText(Data("product_2chip.prod")).Replace("CONST\tENC_TYPE\t0x0005\t0x0009", "CONST\tENC_TYPE\t0x0005"));

            var ex = Assert.Throws<FileReaderException>(() => new ProductFileReader().Read(path));
            Assert.Contains("ENC_TYPE", ex.Message);
            // An unknown configuration name is reported by that name.
            File.WriteAllText(path, File.ReadAllText(Data("product_2chip.prod")).Replace("CONFIG\tCC", "CONFIG\tCX"));
            Assert.Contains("CX", Assert.Throws<FileReaderException>(() => new ProductFileReader().Read(path)).Message);
        }

        [Fact]
        public void LimitFileIsReadIntoTestSequence()
        {
            var sequence = new LimitFileReader().Read(Data("limit_2chip.lim"));

            // Each test name carries its block parameters after the '@'.
            Assert.Equal(new[] { "BLOCK_Supply@V5,Calibrated=True", "BLOCK_Communication@ENC1", "BLOCK_Communication@ENC2" }, sequence.Tests.Select(t => t.Name));
            var supply = Assert.IsType<SupplyTest>(sequence.Tests[0]);
            Assert.Equal(10, supply.Limits.Count);
            // Ten limits are one block limit plus nine others. The block limit is pinned to
            // exactly 9.
            Assert.Equal((9.0, 9.0), (supply.Limits[Quanorix.API.Test.Test.BLOCK_KEY].Minimum, supply.Limits[Quanorix.API.Test.Test.BLOCK_KEY].Maximum));
            var vdd = supply.Limits["VDD_CT"];
            Assert.Equal((4.75, 5.25, "V", 1), (vdd.Minimum, vdd.Maximum, vdd.Unit, vdd.BlockValue));
            Assert.Equal(2, Assert.IsType<CommunicationTest>(sequence.Tests[2]).ChipCondition);
        }

        [Fact]
        public void LimitForUnknownResultIsReported()
        {
            var path = Path.Combine(_dir, "bad.lim");
            File.WriteAllText(path, File.ReadAllText(Data("limit_1chip.lim")).Replace("IDD_LV\t", "IDD_XX\t"));

            Assert.Throws<FileReaderException>(() => new LimitFileReader().Read(path));
        }

        [Fact]
        public void MemoryFileIsReadForEachChip()
        {
            var chip1 = new MemoryFileReader().Read(Data("memory_2chip.mem"));
            var chip2 = new MemoryFileReader().Read(Data("memory_2chip.mem"), 1);

            Assert.Equal(446 - 2, chip1.MemoryEntries.Count);
            // Address 531 holds different data per chip. Read without an index gives the first
            // chip, and index 1 gives the second.
            Assert.Equal((0x21, 0x22), (chip1.MemoryEntries[531].Data, chip2.MemoryEntries[531].Data));
            var sc = chip2.MemoryEntries[937];
            Assert.Equal(("SC_CORE_1", 3, 0x05, 0xFF), (sc.Label, (int)sc.RAMAddress, (int)sc.Data, (int)sc.RAMData));
            // Some entries have no RAM address.
            Assert.False(chip1.MemoryEntries[521].IsRAMAddressValid);

            var bad = Path.Combine(_dir, "bad.mem");
            // One non-hex digit in an address rejects the whole file.
            File.WriteAllText(bad, File.ReadAllText(Data("memory_2chip.mem")).Replace("0x0209", "0x02G9"));
            Assert.Throws<FileReaderException>(() => new MemoryFileReader().Read(bad));
        }

        [Fact]
        public void MemoryIsDecodedIntoConfigurations()
        {
            // Loading twice checks that ActiveChip follows the newest product, not a chip of the
            // first.
            LoadTwoChipProduct();
            var product = LoadTwoChipProduct();
            Assert.Same(product.Chips[0], EncoderManager.Instance.ActiveChip);
            var map1 = product.Chips[0].MemoryMap;
            var map2 = product.Chips[1].MemoryMap;
            map1.UpdateConfigurations();
            map2.UpdateConfigurations();

            var fc = map1.ConfigurationFirstChoice.Core;
            Assert.Equal((6, 0x17, 5), (fc.Orientation.Code, fc.MaxSpeed.Code, fc.Resolution.Code));
            Assert.Equal(new byte[] { 0x14, 0x23, 0, 0x15, 0x40, 0, 0, 0x33, 0x11, 0x05, 0x00, 0x10 }, fc.ShadowData);
            // chip 1: second choice blank, LUT, LUT option and serial number programmed
            var otp1 = map1.ConfigurationOTP;
            Assert.Null(otp1.Core.Orientation);
            Assert.True(otp1.Core.CanWrite);
            Assert.Equal((200, -200, 0), (otp1.LUT.Entries[64].DecValue, otp1.LUT.Entries[192].DecValue, otp1.LUT.Entries[0].DecValue));
            // A programmed LUT can no longer be written.
            Assert.Equal((8, false), (otp1.LUT.LUTOption.Code, otp1.LUT.CanWrite));
            Assert.Equal((0x1234, 0x002A, 0x0100, false), (otp1.SN.SN1, otp1.SN.SN2, otp1.SN.SN3, otp1.SN.CanWrite));
            Assert.True(map1.Zone2Lock);
            // chip 2: second choice programmed, LUT and serial number blank
            var otp2 = map2.ConfigurationOTP.Core;
            Assert.Equal((10, 0x17, 6, 5.0, false), (otp2.Orientation.Code, otp2.MaxSpeed.Code, otp2.Resolution.Code, otp2.Voltage.Voltage, otp2.CanWrite));
            Assert.Equal((true, true), (map2.ConfigurationOTP.LUT.CanWrite, map2.ConfigurationOTP.SN.CanWrite));
            Assert.False(map2.Zone2Lock);
        }

        [Fact]
        public void ScriptsAndDumpComeOutForKnownConfiguration()
        {
            var product = LoadTwoChipProduct();
            var map1 = product.Chips[0].MemoryMap;
            var map2 = product.Chips[1].MemoryMap;
            map1.UpdateConfigurations();
            map2.UpdateConfigurations();

            // RAM core: first-choice settings; orientation bytes keep the tap bits
            map1.ConfigurationRAM.Core.CopyFromWOTarget(map1.ConfigurationFirstChoice.Core);
            var ram = map1.CreateCoreScript(ConfigurationLocation.RAM).ToDictionary(t => (int)t.Item1, t => (int)t.Item2);
            // The keys keep script order, so 19 and 20 must come before 17 and 18.
            Assert.Equal(new[] { 2, 3, 4, 5, 6, 7, 8, 9, 19, 20, 17, 18 }, ram.Keys);
            Assert.Equal((0x17, 0xE2, 0x1D, 5, 0x10), (ram[4], ram[7], ram[8], ram[20], ram[18]));

            // OTP core on blank second choice, then read back through the decoder
            map1.ConfigurationOTP.Core.CopyFromWOTarget(map1.ConfigurationFirstChoice.Core);
            map1.ConfigurationOTP.Core.Voltage = EncoderManager.Instance.GetVoltageOption(0x33, 0);
            var otp = map1.CreateCoreScript(ConfigurationLocation.OTP);
            Assert.Equal(new ushort[] { 936, 937, 938, 939, 940, 941, 942, 943, 974, 975, 1005 }, otp.Select(t => t.Item1));
            map1.UpdateConfigurations();
            Assert.Equal((6, 0x17, 5, 0x33), (map1.ConfigurationOTP.Core.Orientation.Code, map1.ConfigurationOTP.Core.MaxSpeed.Code, map1.ConfigurationOTP.Core.Resolution.Code, map1.ConfigurationOTP.Core.Voltage.Code));

            // LUT: chip 1's OTP table packed into chip 2's blank OTP gives chip 1's bytes
            map2.ConfigurationOTP.LUT.CopyFrom(map1.ConfigurationOTP.LUT);
            var lut = map2.CreateLUTScript(ConfigurationLocation.OTP);
            // 256 entries of 12 bits pack into 384 bytes at 550..933, and a 385th write puts LUT
            // option 8 at 1006.
            Assert.Equal(385, lut.Length);
            Assert.Equal(Enumerable.Range(550, 384).Select(a => (ushort)map1.MemoryEntries[(ushort)a].Data), lut.Take(384).Select(t => t.Item2));
            Assert.Equal(Tuple.Create((ushort)1006, (ushort)8), lut[384]);
            map2.ConfigurationRAM.LUT.CopyFrom(map1.ConfigurationOTP.LUT);
            var ramLut = map2.CreateLUTScript(ConfigurationLocation.RAM);
            // The RAM LUT takes one write per entry at 0x100 + index, so entry 64 goes to 0x140
            // with its value 200.
            Assert.Equal((256, 0x100 + 64, 200), (ramLut.Length, (int)ramLut[64].Item1, (int)ramLut[64].Item2));

            // serial number: written into blank OTP, refused where a different one is programmed
            map2.ConfigurationOTP.SN.CopyFrom(new SerialNumber(ConfigurationLocation.OTP, new byte[] { 1, 2, 3, 4, 5, 6 }));
            // The six bytes are not contiguous: two go to 990–991 and four to 967–970.
            Assert.Equal(new[] { Tuple.Create((ushort)990, (byte)1), Tuple.Create((ushort)991, (byte)2), Tuple.Create((ushort)967, (byte)3), Tuple.Create((ushort)968, (byte)4), Tuple.Create((ushort)969, (byte)5), Tuple.Create((ushort)970, (byte)6) }, map2.CreateSNScript());
            map1.ConfigurationOTP.SN.SN3 = 7;
            // Chip 1 already holds a different serial number in OTP, so building a script for a
            // new one throws.
            Assert.Throws<Quanorix.API.Exceptions.OTPMemoryHasAlreadyBeenWrittenException>(() => map1.CreateSNScript());

            var dump = map2.CreateDumpString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(map2.MemoryEntries.Count, dump.Length);
            // 0x03DE is 990, so the dump shows the byte the serial-number script just set.
            Assert.Contains("0x03DE\t0x01", dump);
        }

        [Fact]
        public void CodesAndSettingsRoundTrip()
        {
            var code = new ProductCode(0x12, 0x05, 0x4A, 0x21, true, 0x09, 0x22);
            // For this IT sensor, chip index 1 is the default active chip.
            Assert.Equal((true, 1), (code.IsITSensor, code.GetDefaultActiveChipIndex()));
            Assert.Equal(code, code.Clone());
            var single = new ProductCode(0x12, 0x05, 0x4A, 0x21);
            // The set holding the single-chip code finds the code with second-chip fields, so
            // equality and hashing treat them as equal.
            Assert.Contains(new ProductCode(0x12, 0x05, 0x4A, 0x21, true, 0x09, 0x22), new System.Collections.Generic.HashSet<ProductCode> { single });
            ConfigurationOption none = null;
            // == with a null operand must compare without throwing.
            Assert.True(none == null);
            // 1200 is 1000 / 50 × 60.
            Assert.Equal("5 - 1200.000 [RPM]", new Gear("Gear50") { PeriodValue = 50 }.GetMaxSpeedString(5, 1000));

            var sn = new SerialNumber(ConfigurationLocation.OTP, new byte[] { 1, 2, 3, 4, 5, 6 });
            // Each pair of bytes is read high byte first: 1, 2 gives 0x0102.
            Assert.Equal((0x0102, 0x0304, 0x0506), (sn.SN1, sn.SN2, sn.SN3));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, sn.ToArray());
            var snCopy = new SerialNumber(ConfigurationLocation.FILE);
            snCopy.FromString(sn.ToXmlString());
            Assert.Equal(sn, snCopy);

            var entry = new LUTEntry(5, 0) { Angle = -10f };
            // −455 in 12-bit two's complement is 4096 − 455 = 3641 = 0xE39.
            Assert.Equal((-455, 0xE39), (entry.DecValue, entry.HexValue));
            // The angle reads back as −10 even though the stored value is a rounded integer.
            Assert.Equal(-10.0, entry.Angle, 2);
            var entryCopy = new LUTEntry(0, 0);
            entryCopy.FromString(entry.ToXmlString());
            // FromString restores the address as well; the copy started at 0.
            Assert.Equal((5, 0xE39), (entryCopy.Address, entryCopy.HexValue));

            var config = new ProductConfiguration(ConfigurationLocation.FILE) { EncoderType = "PO_1234-X", SelectedLUTOption = LUTOption.Custom };
            config.Core.Orientation = new OrientationOption(6, 3);
            config.Core.MaxSpeed = new MaxSpeedOption(0x17, 5, 2000, 12);
            config.Core.Resolution = new ResolutionOption(0x0C, 12, 5, ChipVersion.V3C);
            config.Core.Voltage = new VoltageOption(0x33, 2);
            config.SN.SN1 = 0x1234;
            Assert.Equal("PO_1234-3051282", config.ToString());
            var configCopy = new ProductConfiguration(ConfigurationLocation.FILE);
            // The round trip must give back the same text, serial number and frequency.
            configCopy.FromString(config.ToXmlString());
            Assert.Equal(("PO_1234-3051282", 0x1234, 2000.0), (configCopy.ToString(), configCopy.SN.SN1, configCopy.Core.MaxSpeed.MaxFreqency));

            var port = new SerialPortSettings("com7") { Baudrate = 9600 };
            var portCopy = new SerialPortSettings();
            portCopy.FromString(port.ToXmlString());
            // The port name comes back upper-cased.
            Assert.Equal(("COM7", 9600), (portCopy.ComPort, portCopy.Baudrate));
        }

        [Fact]
        public void SupplyIsJudgedAgainstTheCommandedVoltage()
        {
            Assert.True(new SupplyResult { CommandedSupplyVoltage = 5.0, SupplyVoltage = 5.02, SupplyCurrent = 12 }.IsOK);
            // The voltage is judged against the commanded value, so 3.29 passes at 3.3 and 2.0
            // fails at 5.0.
            Assert.True(new SupplyResult { CommandedSupplyVoltage = 3.3, SupplyVoltage = 3.29, SupplyCurrent = 12 }.IsOK);
            Assert.False(new SupplyResult { CommandedSupplyVoltage = 5.0, SupplyVoltage = 2.0, SupplyCurrent = 12 }.IsOK);
            // A current of 80 fails even at exactly the commanded voltage.
            Assert.False(new SupplyResult { CommandedSupplyVoltage = 2.0, SupplyVoltage = 2.0, SupplyCurrent = 80 }.IsOK);
        }

        private static EncoderConfiguration KnownConfiguration()
        {
            var config = new EncoderConfiguration(ConfigurationLocation.RAM) { EncoderType = "PO_1234-X" };
            var scale = new Scale("Scale20um") { PeriodValue = 20 };
            config.Core.Target = scale;
            config.Core.Orientation = new OrientationOption(6, 3);
            config.Core.MaxSpeed = new MaxSpeedOption(0x17, 5, 2000, 12) { Target = scale };
            config.Core.Resolution = new ResolutionOption(0x05, 5, 5, ChipVersion.V3C) { Target = scale };
            config.Core.Voltage = new VoltageOption(0x50, 1);
            config.LUT.LUTOption = LUTOption.Custom;
            for (int i = 0; i < EncoderLUT.NUMBER_OF_ENTRIES; i++)
                config.LUT.Entries[i].DecValue = (short)(i - 128);
            config.SN.SN1 = 0x1234;
            return config;
        }

        [Fact]
        public void MeasurementFileIsWrittenForResult()
        {
            // A fixed timestamp makes the two saves byte-identical.
            var t0 = new DateTime(2024, 5, 6, 12, 0, 0);
            var result = new MeasurementResult { Configuration = KnownConfiguration(), ReferenceEncoderResolution = 0.05, MeasurementMode = MeasurementModeEnum.NORMAL, TimeStamp = t0 };
            result.Points.Add(Tuple.Create(t0, 0.0, 0.1, 0.0, 0.0));
            result.Points.Add(Tuple.Create(t0.AddSeconds(1.5), 20.0, 20.05, 0.0, 0.0));
            var writer = new MeasurementFileWriter(MeasurementFileWriter.MeasurementCSVVersion.VER_1_0);
            var first = Path.Combine(_dir, "first.csv");
            var second = Path.Combine(_dir, "second.csv");

            writer.SaveToFile(result, first);
            writer.SaveToFile(result, second);

            var lines = File.ReadAllLines(second);
            Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
            // 4660 is 0x1234 written in decimal.
            Assert.Equal(new[] { "sep=,", "File Writer, MeasurementFileWriter", "File Version, 1.0", "Date, 2024/05/06", "Time, 12:00:00", "Encoder Configuration, PO_1234-3050581", "Serial Number 1, 4660" }, lines.Take(7));
            Assert.Equal(256, lines.Count(l => l.StartsWith("LUT Value ")));
            Assert.Contains("LUT Value 255, 127", lines);
            // 2000 Hz over a 20 um period gives 0.040 m/s.
            Assert.Contains("BB - MaxSpeed, 5 - 0.040 [m/s]", lines);
            Assert.Contains("Target, Scale20um", lines);
            // The last point is numbered 1, taken 1.5 s after the first, with reference 20 and
            // encoder 20.05.
            Assert.Equal("1,1.5,20,20.05, 0, 0", lines.Last());

            // A culture with a decimal comma writes the same numbers.
            var comma = Path.Combine(_dir, "comma.csv");
            var culture = Thread.CurrentThread.CurrentCulture;
            // A culture with a decimal comma must not change the written numbers.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { writer.SaveToFile(result, comma); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            Assert.Equal(lines.Last(), File.ReadAllLines(comma).Last());
        }

        [Fact]
        public void LinearisationFileIsWrittenForResult()
        {
            var lin = new ManualLinearisation();
            lin.Result.Configuration = KnownConfiguration();
            foreach (var (reference, encoder) in new[] { (0.0, 0.1), (5.0, 4.95), (10.0, 10.2) })
            {
                var cluster = new LinearizationCluster(encoder);
                cluster.AddPoint(new LinearisationMeasurementPoint(reference, encoder));
                // Clusters are keyed by their encoder reading.
                lin.MeasurementClusters[encoder] = cluster;
            }
            var path = Path.Combine(_dir, "lin.csv");

            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { new LinearisationFileWriter(LinearisationFileWriter.LinearisationCSVVerison.VER_1_0).SaveToFile(lin, path); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }

            var lines = File.ReadAllLines(path);
            Assert.Equal(new[] { "sep=,", "File Writer, LinearisationFileWriter", "File Version, 1.0" }, lines.Take(3));
            Assert.Contains("Encoder Configuration, PO_1234-3050581", lines);
            Assert.Equal(256, lines.Count(l => l.StartsWith("LUT Value ")));
            // Encoder minus reference is 0.1, −0.05 and 0.2. The spread of 0.25 is shown as
            // ±0.125.
            Assert.Contains("Non-linearity before linearisation, \u00B10.125 [um]", lines);
            // The last line is point 2, with reference 10 and encoder 10.2, in dot notation
            // despite the comma culture.
            Assert.Equal("2,10,10.2, 0, 0", lines.Last());
        }
    }
}
