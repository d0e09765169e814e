using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Quanorix.API.Definitions;
using Quanorix.API.Hardware;
using Quanorix.API.Linearisation;
using Quanorix.API.Product;
using Quanorix.API.Test;
using SimulatedEncoder;
using Xunit;
using static Quanorix.API.Linearisation.LinearisationBase;
using static Quanorix.API.Linearisation.LinearisationConfiguration;

namespace ProofsAndAlgorithms.Tests
{
    /// <summary>
    /// Test sequences and linearisations of the sample product, run through InterfaceBoard against
    /// the simulated encoder.
    /// </summary>
    [Collection("Quanorix singletons")]
    public class QuanorixDeviceTests
    {
        private const double ReferenceStep = 0.005;

        /// <summary>
        /// Loads the sample product with a 20 um scale, and connects a simulated encoder whose OTP
        /// holds the sample memory file and the chip's revision code.
        /// </summary>
        private static EncoderSimulator Connect(out Product product)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "quanorix");
            // The product file's targets come from the product database; the scale is made here.
            string prod = File.ReadAllText(Path.Combine(dir, "product_1chip.prod"));
            prod = prod.Substring(0, prod.IndexOf("TARGETS") + "TARGETS".Length);
            product = Product.CreateFromDB(1, "PO_1234-X", prod, File.ReadAllText(Path.Combine(dir, "limit_1chip.lim")), File.ReadAllText(Path.Combine(dir, "memory_1chip.mem")));
            EncoderManager.Instance.ActiveProduct = product;

            var map = product.Chips[0].MemoryMap;
            map.UpdateConfigurations();
            map.ConfigurationRAM.CopyFrom(map.ConfigurationFirstChoice);
            product.ActiveTarget = new Scale("Scale20um") { PeriodValue = 20.0 };

            var core = map.ConfigurationRAM.Core;
            var sim = new EncoderSimulator(core.PeriodLength, core.IndexCount, ReferenceStep, (ushort)ProductChipVersionEnum.Cindy);
            foreach (var entry in map.MemoryEntries.Values)
                sim.WriteOTP(entry.OTPAddress, entry.Data);
            sim.WriteOTP(122, GlobalDefinitions.ChipVersionCode(product.ChipVersion));
            sim.Connect().Wait();

            InterfaceBoard.Instance.Communicator = sim;
            InterfaceBoard.Instance.ActiveConfiguration = map.ConfigurationRAM;
            InterfaceBoard.Instance.ReferenceEncoderResolution = ReferenceStep;
            return sim;
        }

        private static bool WaitFor(Func<bool> done, double seconds)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
                Thread.Sleep(20);
            return done();
        }

        private static AutomaticLinearisation StartLinearisation(EncoderSimulator sim, ModeEnum mode, IndexConnectionEnum index)
        {
            var lin = new AutomaticLinearisation();
            lin.Configuration.Goal = GoalEnum.NEW_LINEARISATION;
            lin.Configuration.Mode = mode;
            lin.Configuration.IndexConnection = index;
            lin.Configuration.Repetitions = 3;
            // Still for a moment, then about 2 periods a second.
            sim.Move(40.0, 0.3);
            lin.Start();
            return lin;
        }

        [Fact]
        public void TestSequenceOfSampleProductIsJudgedAgainstItsLimits()
        {
            var sim = Connect(out var product);
            sim.TurboMode();

            var protocol = new TestProtocol("operator", product, null);
            foreach (var test in product.Sequence.Tests)
                test.Execute(protocol);

            Assert.True(protocol.AllInLimits);
            Assert.All(product.Sequence.Tests, t => Assert.True(t.BlockIsOK, t.Name));
            var supply = product.Sequence.Tests.OfType<SupplyTest>().Single();
            Assert.Equal(9, supply.Results.Count(r => r.Key != Test.BLOCK_KEY && r.Value.IsOK));
            var chip = product.Sequence.Tests.OfType<CommunicationTest>().Single().DIDataResult;
            Assert.Equal("QX1234", chip.TSMC);
            Assert.Equal(7, chip.WaferNo);

            // A supply line that drops a volt under load takes VDD out of its limits.
            sim.SupplyResistance = 100.0;
            var sagging = new TestProtocol("operator", product, null);
            supply.Execute(sagging);

            Assert.False(supply.Results["VDD_CT"].IsOK);
            Assert.False(supply.BlockIsOK);
            Assert.False(sagging.AllInLimits);

            // A test without a BLOCK limit fails its block but has not thrown.
            supply.Limits.Remove(Test.BLOCK_KEY);
            var unlimited = new TestProtocol("operator", product, null);
            supply.Execute(unlimited);
            Assert.False(unlimited.HasThrownException);
        }

        [Fact]
        public void WrongChipRevisionAndLostLinkFailTheSequence()
        {
            var sim = Connect(out var product);
            var communication = product.Sequence.Tests.OfType<CommunicationTest>().Single();
            var supply = product.Sequence.Tests.OfType<SupplyTest>().Single();

            // Programming more bits of the revision code turns V3C's 0x3C into 0x20.
            sim.WriteOTP(122, 0x20);
            var protocol = new TestProtocol("operator", product, null);
            communication.Execute(protocol);

            Assert.Equal(0x20, communication.Results["COM_Version"].Value);
            Assert.False(communication.BlockIsOK);
            Assert.False(protocol.AllInLimits);

            sim.Disconnect();
            var unplugged = new TestProtocol("operator", product, null);
            supply.Execute(unplugged);

            Assert.True(unplugged.HasThrownException);
            Assert.False(unplugged.AllInLimits);
            communication.Execute(new TestProtocol("operator", product, null));
            Assert.False(communication.IsOK);
            // Without a protocol the failure is only logged.
            supply.Execute(null);
        }

        [Fact]
        public void ContinuousLinearisationReducesNonLinearityAndCanBeCancelled()
        {
            var sim = Connect(out _);

            var lin = StartLinearisation(sim, ModeEnum.CONTINUOUS, IndexConnectionEnum.CONNECTED);

            Assert.True(WaitFor(() => lin.Status == LinearisationStatus.DONE, 10), lin.Status + ": " + lin.Result.Message);
            Assert.Equal(ResultStatus.Success, lin.Result.Status);
            Assert.True(lin.MeasurementClusters.Count > 50);
            Assert.True(lin.NonLinearityPost < lin.NonLinearityPrior, $"prior {lin.NonLinearityPrior}, post {lin.NonLinearityPost}");
            Assert.Contains(lin.Result.Configuration.LUT.Entries, e => e.DecValue != 0);

            // The same linearisation run again in the other direction.
            sim.Move(-40.0, 0.3);
            lin.Start();
            Assert.True(WaitFor(() => lin.Status == LinearisationStatus.DONE, 10), lin.Status + ": " + lin.Result.Message);

            var cancelled = StartLinearisation(sim, ModeEnum.CONTINUOUS, IndexConnectionEnum.CONNECTED);
            Thread.Sleep(500);
            cancelled.Cancel();

            Assert.Equal(LinearisationStatus.CANCELED, cancelled.Status);
            Assert.Equal("Linearisation Aborted.", cancelled.Result.Message);
        }

        [Theory]
        [InlineData(ModeEnum.CONTINUOUS, IndexConnectionEnum.NOT_CONNECTED)]
        [InlineData(ModeEnum.TRIGGERED, IndexConnectionEnum.CONNECTED)]
        public void OtherLinearisationModesReachTheirResult(ModeEnum mode, IndexConnectionEnum index)
        {
            var sim = Connect(out _);

            var lin = StartLinearisation(sim, mode, index);

            Assert.True(WaitFor(() => lin.Status == LinearisationStatus.DONE, 10), lin.Status + ": " + lin.Result.Message);
            Assert.Equal(ResultStatus.Success, lin.Result.Status);
            Assert.True(lin.NonLinearityPost < lin.NonLinearityPrior, $"prior {lin.NonLinearityPrior}, post {lin.NonLinearityPost}");
            // The run puts the caller's index settings back: the counter no longer restarts at the index.
            Assert.Equal((false, 255), (InterfaceBoard.Instance.ResetUponIndex, (int)EncoderManager.Instance.DefaultActiveChip.MemoryMap.RAMConfigEntries[17].RAMData));

            // A cancelled run ends cancelled and computes no LUT: the RAM keeps the default one Start loaded.
            var cancelled = StartLinearisation(sim, mode, index);
            Thread.Sleep(500);
            cancelled.Cancel();
            WaitFor(() => InterfaceBoard.Instance.MeasurementMode == MeasurementModeEnum.NORMAL, 2);
            Assert.Equal((LinearisationStatus.CANCELED, new EncoderLUT(ConfigurationLocation.RAM)), (cancelled.Status, EncoderManager.Instance.DefaultActiveChip.MemoryMap.ConfigurationRAM.LUT));
        }

        // An encoder that moves while the initial position is read fails the run, which puts the
        // index settings back.
        [Fact]
        public void MovingEncoderFailsTheInitialPosition()
        {
            var sim = Connect(out _);
            var lin = new AutomaticLinearisation();
            lin.Configuration.Goal = GoalEnum.NEW_LINEARISATION;
            lin.Configuration.IndexConnection = IndexConnectionEnum.NOT_CONNECTED;
            sim.Move(10.0, 0);
            lin.Start();

            Assert.Equal((LinearisationStatus.CANCELED, ResultStatus.Failed), (lin.Status, lin.Result.Status));
            Assert.Equal((false, 255), (InterfaceBoard.Instance.ResetUponIndex, (int)EncoderManager.Instance.DefaultActiveChip.MemoryMap.RAMConfigEntries[17].RAMData));
        }

        [Fact]
        public void ManualLinearisationRecordsThePointsItReads()
        {
            var sim = Connect(out _);
            var lin = new ManualLinearisation();
            // A new linearisation loads the shipped neutral LUT into the chip's RAM configuration.
            lin.Configuration.Goal = GoalEnum.NEW_LINEARISATION;
            lin.Start();
            Assert.Equal((LinearisationStatus.READY, new EncoderLUT(ConfigurationLocation.RAM)), (lin.Status, EncoderManager.Instance.ActiveChip.MemoryMap.ConfigurationRAM.LUT));
            lin.Configuration.Goal = GoalEnum.VERIFICATION;
            lin.Start();

            // Points past one or more indexes read in the reference's frame too.
            var positions = new[] { 3.0, 7.5, 12.25, 47.5, 87.5 };
            foreach (var x in positions)
            {
                sim.Position = x;
                lin.ReadNextMeasurementPoint();
                Assert.Equal(x, lin.ReferencePosition, 2);
            }

            var points = lin.MeasurementClusters.Values.OrderBy(c => c.QuanorixPosition).ToArray();
            Assert.Equal(positions, points.Select(c => Math.Round(c.ReferencePosition, 2)));
            // Each encoder reading lies within a count and the simulated error of its reference.
            Assert.All(points, c => Assert.InRange(c.NonLinearity, -1.0, 1.0));
        }
    }
}
