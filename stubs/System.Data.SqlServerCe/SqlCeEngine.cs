// Stand-in for SQL Server Compact 4.0's SqlCeEngine (Windows-only, not served): creates, checks and mends the
// database file, which here is an SQLite file in the one format the stand-in writes.
using System.Data.SQLite;
using System.IO;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine : IDisposable
    {
        public SqlCeEngine()
        {
        }

        public SqlCeEngine(string connectionString)
        {
            LocalConnectionString = connectionString;
        }

        public string LocalConnectionString { get; set; }

        private string DataSource => new SqlCeConnectionStringBuilder(LocalConnectionString).DataSource;

        public void CreateDatabase()
        {
            if (File.Exists(DataSource))
                throw new SqlCeException($"The database file already exists. [ Data Source = {DataSource} ]");
            SQLiteConnection.CreateFile(DataSource);
        }

        /// <summary>Brings the file to the current format: the stand-in has one, so it only makes sure the file opens.</summary>
        public void Upgrade()
        {
            using (var connection = new SqlCeConnection(LocalConnectionString)) connection.Open();
        }

        public bool Verify()
        {
            using (var connection = new SqlCeConnection(LocalConnectionString))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = "PRAGMA integrity_check";
                return (string)command.ExecuteScalar() == "ok";
            }
        }

        public void Repair(string connectionString, RepairOption options)
        {
            using (var connection = new SqlCeConnection(connectionString ?? LocalConnectionString))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = "VACUUM";
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
        }
    }
}
