using System.Data;
using System.IO;

namespace Quanorix.API.Database
{
    /// <summary>
    /// The product database: a SQLite file whose path the caller sets before the first query.
    /// </summary>
    public class ProductDatabase
    {
        public static ProductDatabase Instance { get; } = new ProductDatabase();

        /// <summary>
        /// Path of the SQLite database file.
        /// </summary>
        public string FilePath { get; set; }

        public DataRow SelectFirst(string query)
        {
            return new DatabaseConnector(FilePath).SelectFirst(query);
        }

        /// <summary>
        /// Creates a database file at the path from the shipped schema and seed rows.
        /// </summary>
        public static void CreateFile(string filePath)
        {
            using (Stream stream = typeof(ProductDatabase).Assembly.GetManifestResourceStream("Quanorix.API.Database.ProductDatabase.sql"))
            using (StreamReader reader = new StreamReader(stream))
                new DatabaseConnector(filePath).Execute(reader.ReadToEnd());
        }
    }
}
