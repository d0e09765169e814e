using System;
using System.Data;
using System.IO;
using System.Linq;
using Quanorix.API.Database;
using Quanorix.API.Definitions;
using Quanorix.API.Exceptions;
using Quanorix.API.FileImport;
using Quanorix.API.Product;
using Xunit;

namespace ProofsAndAlgorithms.Tests
{
    /// <summary>
    /// The product database made from the shipped SQL: targets and air gaps, the targets of a
    /// product file and a product built from the three file texts.
    /// </summary>
    [Collection("Quanorix singletons")]
    public class QuanorixDatabaseTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own database file.
        /// </summary>
        private readonly string _dbFile = Path.Combine(Path.GetTempPath(), "qdb-" + Guid.NewGuid().ToString("N") + ".sqlite");

        /// <summary>
        /// Each test points the shared ProductDatabase instance at its fresh file. The collection
        /// keeps these tests from running in parallel.
        /// </summary>
        public QuanorixDatabaseTests()
        {
            ProductDatabase.CreateFile(_dbFile);
            ProductDatabase.Instance.FilePath = _dbFile;
        }

        public void Dispose()
        {
            File.Delete(_dbFile);
        }

        /// <summary>
        /// Resolved from the test binaries' folder, so changes to the current directory elsewhere
        /// do not affect it.
        /// </summary>
        private static string Data(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "quanorix", name);

        [Fact]
        public void TargetAndAirGapAreReadFromDatabase()
        {
            Target target = Target.FromDatabase("Scale20um");

            Assert.IsType<Scale>(target);
            Assert.Equal((20.0, "Linear scale, 20 um period"), (target.PeriodValue, target.Description));
            Assert.Equal(0x018, target.StandardLUTs["ACCORDING_SCALE_AG300"].Entries[64].HexValue);
            // The target has an AG300 standard LUT, so the 300 um range has one and the 100 um
            // range has none.
            Assert.False(target.HasNoStandardLUT(AirGapRangeEnum.R300UM, false));
            Assert.True(target.HasNoStandardLUT(AirGapRangeEnum.R100UM, false));
            Assert.Null(Target.FromDatabase("NoSuchTarget"));
            // A name holding a double quote is looked up as plain text and matches nothing.
            Assert.Null(Target.FromDatabase("Scale\"20um"));

            AirGap airGap = new AirGap();
            airGap.ParamsFromDb(target.GetType(), target.PeriodValue);
            Assert.True(airGap.ParamsValid);
            Assert.Equal(305.0 - 112.5, airGap.AirGapFromRatio(Math.E), 9);
            // No parameters are stored for a 21 um period, so a failed lookup also clears the
            // earlier valid ones.
            airGap.ParamsFromDb(target.GetType(), 21.0);
            Assert.False(airGap.ParamsValid);
        }

        [Fact]
        public void ProductFileTargetsResolveThroughDatabase()
        {
            Product product = new ProductFileReader().Read(Data("product_1chip.prod"));

            Assert.Equal(new[] { "Scale20um", "Wheel500" }, product.Targets.Select(t => t.Name));
            Assert.IsType<Codewheel>(product.Targets[1]);
            Assert.Equal(500.0, product.Targets[1].PeriodValue);

            // A name the database does not hold adds nothing.
            string unknown = File.ReadAllText(Data("product_1chip.prod")).Replace("Wheel500", "Wheel500, NoSuchTarget");
            // The byte overload reads the edited text; the unknown name is dropped and the two
            // known targets stay.
            Assert.Equal(2, new ProductFileReader().Read(System.Text.Encoding.UTF8.GetBytes(unknown)).Targets.Count);
        }

        [Fact]
        public void ProductIsCreatedFromFileTexts()
        {
            string prod = File.ReadAllText(Data("product_1chip.prod"));
            // CreateFromDB takes the file texts themselves, not paths.
            Product product = Product.CreateFromDB(7, "Stored product", prod, File.ReadAllText(Data("limit_1chip.lim")), File.ReadAllText(Data("memory_1chip.mem")));

            Assert.Equal((7, "Stored product", prod), (product.ID, product.Name, product.ProductFile));
            Assert.Equal(new[] { "Scale20um", "Wheel500" }, product.Targets.Select(t => t.Name));
            Assert.True(product.TestSequenceDefined);
            Assert.NotNull(product.Chips.Single().MemoryMap);
            Assert.Equal((0x0012, 0x01), (product.Code.Package, product.Code.Chip1));
        }

        [Fact]
        public void RowValuesConvertAndFallBackToDefaults()
        {
            DataRow row = ProductDatabase.Instance.SelectFirst("* FROM Targets WHERE TargetName=\"Wheel500\"");

            Assert.Equal(2, DatabaseConnector.GetRowValue(row, "TargetTypeID", 0));
            // The default's type picks the conversion of the stored value.
            Assert.Equal(new byte[0], DatabaseConnector.GetRowValue(row, "Image", new byte[0]));
            // A missing column gives the default back.
            Assert.Equal("x", DatabaseConnector.GetRowValue(row, "NoSuchColumn", "x"));
            // A text column read as int throws instead of falling back.
            Assert.Throws<DatabaseException>(() => DatabaseConnector.GetRowValue(row, "Description", 0));
        }

        [Fact]
        public void QueryErrorsSurfaceAsDatabaseException()
        {
            Assert.Throws<DatabaseException>(() => ProductDatabase.Instance.SelectFirst("* FROM NoSuchTable"));
            // A missing file and a missing table both come out as DatabaseException.
            Assert.Throws<DatabaseException>(() => new DatabaseConnector(_dbFile + ".missing").SelectFirst("1"));
        }
    }
}
