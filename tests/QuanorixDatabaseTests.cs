using System;
using System.Data;
using System.IO;
using Quanorix.API.Database;
using Quanorix.API.Exceptions;
using Xunit;

namespace ProofsAndAlgorithms.Tests
{
    public class QuanorixDatabaseTests : IDisposable
    {
        private readonly string _dbFile = Path.Combine(Path.GetTempPath(), "qdb-" + Guid.NewGuid().ToString("N") + ".sqlite");

        public QuanorixDatabaseTests()
        {
            ProductDatabase.CreateFile(_dbFile);
            ProductDatabase.Instance.FilePath = _dbFile;
        }

        public void Dispose()
        {
            File.Delete(_dbFile);
        }

        [Fact]
        public void RowValuesConvertAndFallBackToDefaults()
        {
            DataRow row = ProductDatabase.Instance.SelectFirst("* FROM Targets WHERE TargetName=\"Wheel500\"");

            Assert.Equal(2, DatabaseConnector.GetRowValue(row, "TargetTypeID", 0));
            Assert.Equal(500.0, DatabaseConnector.GetRowValue(row, "PeriodValue", 0.0));
            Assert.Equal(new byte[0], DatabaseConnector.GetRowValue(row, "Image", new byte[0]));
            Assert.Equal("x", DatabaseConnector.GetRowValue(row, "NoSuchColumn", "x"));
            Assert.Throws<DatabaseException>(() => DatabaseConnector.GetRowValue(row, "Description", 0));
        }

        [Fact]
        public void QueryErrorsSurfaceAsDatabaseException()
        {
            Assert.Null(ProductDatabase.Instance.SelectFirst("* FROM Targets WHERE TargetName=\"none\""));
            Assert.Throws<DatabaseException>(() => ProductDatabase.Instance.SelectFirst("* FROM NoSuchTable"));
            Assert.Throws<DatabaseException>(() => new DatabaseConnector(_dbFile + ".missing").SelectFirst("1"));
        }
    }
}
