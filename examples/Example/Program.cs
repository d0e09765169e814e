using System;
using System.IO;
using System.Linq;
using System.Threading;
using galverex.Log;
using galverex.Log.Writer;
using galverex.Serialization.ParameterNodes;
using Quanorix.API.Database;
using Quanorix.API.Definitions;
using Quanorix.API.FileWriter;
using Quanorix.API.Hardware;
using Quanorix.API.Linearisation;
using Quanorix.API.Product;
using Quanorix.API.Results;
using Quanorix.API.Test;
using SimulatedEncoder;
using static Quanorix.API.Linearisation.LinearisationBase;

namespace Example
{
    /// <summary>
    /// Settings of this run, saved and read back with ParameterNode.
    /// </summary>
    [ParameterNode]
    public class ExampleSettings : IParameterNode
    {
        [ParameterNodeProperty]
        public string Operator { get; set; }

        /// <summary>
        /// Distance of one reference encoder count, in um.
        /// </summary>
        [ParameterNodeProperty]
        public double ReferenceStep { get; set; }

        [ParameterNodeProperty]
        public int Repetitions { get; set; }
    }

    /// <summary>
    /// Runs the jobs of both libraries once, on the tests' sample files and the simulated encoder
    /// from stubs/, and writes everything into a folder under the temp folder.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            string output = Path.Combine(Path.GetTempPath(), "quanorix-example");
            if (Directory.Exists(output))
                Directory.Delete(output, true);
            Directory.CreateDirectory(output);
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

            // Log to the console and to an XML file.
            var xmlLog = new XmlLogItemWriter(output, 10000, "example");
            Logger.LogItemWriters.Add(new ConsoleLogItemWriter());
            Logger.LogItemWriters.Add(xmlLog);
            Logger.Open();
            var log = new Logger("Example");
            try
            {
                // Save the settings and read them back.
                string settingsFile = Path.Combine(output, "settings.xml");
                new ExampleSettings { Operator = "example", ReferenceStep = 0.005, Repetitions = 3 }.ToFile(settingsFile);
                var settings = new ExampleSettings();
                settings.FromFile(settingsFile);
                log.Info($"Settings read back from {settingsFile}: operator {settings.Operator}, reference step {settings.ReferenceStep} um, {settings.Repetitions} repetitions");

                // The product database: a file made from the shipped SQL.
                string dbFile = Path.Combine(output, "products.sqlite");
                ProductDatabase.CreateFile(dbFile);
                ProductDatabase.Instance.FilePath = dbFile;

                // The sample product, limit and memory files; the product's targets come from the database.
                Product product = Product.CreateFromDB(1, "PO_1234-X", File.ReadAllText(Path.Combine(data, "product_1chip.prod")),
                    File.ReadAllText(Path.Combine(data, "limit_1chip.lim")), File.ReadAllText(Path.Combine(data, "memory_1chip.mem")));
                EncoderManager.Instance.ActiveProduct = product;
                var map = product.Chips[0].MemoryMap;
                log.Info($"Product {product.Name} ({product.ChipVersion}, {product.Chips.Count} chip): targets {string.Join(", ", product.Targets.Select(t => t.Name + " " + t.PeriodValue))}, "
                    + $"{product.Sequence.Tests.Count} tests, {map.MemoryEntries.Count} memory entries");

                // The chip runs its first-choice configuration on the 20 um scale.
                map.UpdateConfigurations();
                map.ConfigurationRAM.CopyFrom(map.ConfigurationFirstChoice);
                product.ActiveTarget = product.Targets.OfType<Scale>().First();
                var core = map.ConfigurationRAM.Core;

                // The simulated encoder holds the memory file in its OTP, and is handed to the interface board.
                var encoder = new EncoderSimulator(core.PeriodLength, core.IndexCount, settings.ReferenceStep, (ushort)ProductChipVersionEnum.Cindy);
                foreach (var entry in map.MemoryEntries.Values)
                    encoder.WriteOTP(entry.OTPAddress, entry.Data);
                encoder.WriteOTP(122, GlobalDefinitions.ChipVersionCode(product.ChipVersion));
                encoder.TurboMode();
                encoder.Connect().Wait();
                InterfaceBoard.Instance.Communicator = encoder;
                InterfaceBoard.Instance.ActiveConfiguration = map.ConfigurationRAM;
                InterfaceBoard.Instance.ReferenceEncoderResolution = settings.ReferenceStep;

                // The product's test sequence, judged against its limits; each test logs its results.
                var protocol = new TestProtocol(settings.Operator, product, null);
                foreach (var test in product.Sequence.Tests)
                {
                    test.Execute(protocol);
                    log.Info($"{test.Name}: {(test.BlockIsOK ? "OK" : "FAILED")}");
                }
                log.Info($"Test sequence: {(protocol.AllInLimits ? "all in limits" : "out of limits")}");

                // An automatic linearisation while the scale moves by about two periods a second.
                var linearisation = new AutomaticLinearisation();
                linearisation.Configuration.Goal = LinearisationConfiguration.GoalEnum.NEW_LINEARISATION;
                linearisation.Configuration.Mode = LinearisationConfiguration.ModeEnum.CONTINUOUS;
                linearisation.Configuration.IndexConnection = LinearisationConfiguration.IndexConnectionEnum.CONNECTED;
                linearisation.Configuration.Repetitions = settings.Repetitions;
                encoder.Move(40.0, 0.3);
                linearisation.Start();
                for (int i = 0; i < 300 && linearisation.Status != LinearisationStatus.DONE && linearisation.Status != LinearisationStatus.CANCELED; i++)
                    Thread.Sleep(50);
                log.Info($"Linearisation {linearisation.Status} ({linearisation.Result.Status}) on {linearisation.MeasurementClusters.Count} points: "
                    + $"non-linearity before {linearisation.NonLinearityPrior:0.000} um, after {linearisation.NonLinearityPost:0.000} um");

                // A short measurement with the new LUT, written to the measurement file.
                var measurement = new MeasurementResult { Configuration = map.ConfigurationRAM, ReferenceEncoderResolution = settings.ReferenceStep, MeasurementMode = InterfaceBoard.Instance.MeasurementMode };
                InterfaceBoard.Instance.StartRAM();
                for (int i = 0; i < 10; i++)
                {
                    Thread.Sleep(50);
                    var reading = (CounterRefResult)InterfaceBoard.Instance.ReadSingleMeasurement();
                    measurement.Points.Add(Tuple.Create(reading.TimeStamp, reading.ABCounterRef * settings.ReferenceStep, core.CalculateDisplayUnitFromCount(reading.ABCounter), 0.0, 0.0));
                }
                InterfaceBoard.Instance.StopEncoder();
                string measurementFile = Path.Combine(output, "measurement.csv");
                new MeasurementFileWriter(MeasurementFileWriter.MeasurementCSVVersion.VER_1_0).SaveToFile(measurement, measurementFile);
                log.Info($"Measurement of {measurement.Points.Count} points written to {measurementFile}");
            }
            catch (Exception e)
            {
                log.Error(e);
                Environment.ExitCode = 1;
            }
            finally
            {
                log.Info("Log written to " + string.Join(", ", xmlLog.LogFiles));
                Logger.Close();
            }
        }
    }
}
