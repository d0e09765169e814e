using System;
using System.Data;
using System.Globalization;
using Microsoft.Data.Sqlite;
using Quanorix.API.Exceptions;

namespace Quanorix.API.Database
{
    /// <summary>
    /// Runs queries against one SQLite database file.
    /// </summary>
    public class DatabaseConnector
    {
        public string FilePath { get; private set; }

        public DatabaseConnector(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// Runs "SELECT " + query + " LIMIT 1" and returns the first row, or null when there is none.
        /// </summary>
        public DataRow SelectFirst(string query)
        {
            try
            {
                using (SqliteConnection connection = Open(SqliteOpenMode.ReadOnly))
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT " + query + " LIMIT 1";
                    DataTable table = new DataTable();
                    using (SqliteDataReader reader = command.ExecuteReader())
                        table.Load(reader);
                    return table.Rows.Count > 0 ? table.Rows[0] : null;
                }
            }
            catch (SqliteException ex)
            {
                throw new DatabaseException("Query \"" + query + "\" failed on " + FilePath + ": " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Runs SQL text that may hold several statements; the file is created when it does not exist.
        /// </summary>
        public void Execute(string sql)
        {
            try
            {
                using (SqliteConnection connection = Open(SqliteOpenMode.ReadWriteCreate))
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
            catch (SqliteException ex)
            {
                throw new DatabaseException("SQL failed on " + FilePath + ": " + ex.Message, ex);
            }
        }

        private SqliteConnection Open(SqliteOpenMode mode)
        {
            if (string.IsNullOrEmpty(FilePath))
                throw new DatabaseException("No database file set");
            SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = FilePath, Mode = mode, Pooling = false }.ToString());
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Value of a column converted to T; the default when the column is missing or holds NULL.
        /// </summary>
        public static T GetRowValue<T>(DataRow row, string column, T defaultValue)
        {
            if (!row.Table.Columns.Contains(column) || row.IsNull(column))
                return defaultValue;
            object value = row[column];
            if (value is T)
                return (T)value;
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
            {
                throw new DatabaseException("Column " + column + " value " + value + " is no " + typeof(T).Name, ex);
            }
        }
    }
}
