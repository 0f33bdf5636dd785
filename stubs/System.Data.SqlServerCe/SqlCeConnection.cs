// Stand-in for SQL Server Compact 4.0's SqlCeConnection (Windows-only, not served): the database file is an SQLite
// file that this connection hands every statement on to. The password is accepted and not used (no encryption).
namespace System.Data.SqlServerCe
{
    using System.Data.Common;
    using System.Data.SQLite;
    using System.IO;

    public sealed class SqlCeConnection : DbConnection, ICloneable
    {
        private readonly SQLiteConnection _inner = new SQLiteConnection();
        private string _connectionString = string.Empty;

        public SqlCeConnection()
        {
            _inner.StateChange += (sender, e) => OnStateChange(e);
        }

        public SqlCeConnection(string connectionString) : this()
        {
            ConnectionString = connectionString;
        }

        internal SQLiteConnection Inner => _inner;

        public override string ConnectionString
        {
            get => _connectionString;
            set
            {
                _connectionString = value ?? string.Empty;
                _inner.ConnectionString = string.IsNullOrEmpty(DataSource)
                    ? string.Empty
                    : new SQLiteConnectionStringBuilder { DataSource = DataSource }.ConnectionString;
            }
        }

        public override string DataSource => new SqlCeConnectionStringBuilder(_connectionString).DataSource;

        public override string Database => DataSource;

        /// <summary>
        /// A fixed version string; nothing here asks the SQLite library which version it is.
        /// </summary>
        public override string ServerVersion => "4.0.8876.1";

        public override ConnectionState State => _inner.State;

        protected override DbProviderFactory DbProviderFactory => SqlCeProviderFactory.Instance;

        public override void Open()
        {
            if (!File.Exists(DataSource))
                throw new SqlCeException($"The database file cannot be found. Check the path to the database. [ Data Source = {DataSource} ]");
            try
            {
                _inner.Open();
                using (var check = new SQLiteCommand("PRAGMA schema_version", _inner)) check.ExecuteScalar();
            }
            catch (SQLiteException e)
            {
                _inner.Close();
                throw new SqlCeInvalidDatabaseFormatException(e.Message, e);
            }
        }

        public override void Close() => _inner.Close();

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();

        public new SqlCeCommand CreateCommand() => new SqlCeCommand { Connection = this };

        protected override DbCommand CreateDbCommand() => CreateCommand();

        public new SqlCeTransaction BeginTransaction() => BeginTransaction(IsolationLevel.ReadCommitted);

        /// <summary>
        /// Every level except Serializable runs as ReadCommitted, so RepeatableRead is not honoured
        /// here, though SQL Server Compact supports it.
        /// </summary>
        public new SqlCeTransaction BeginTransaction(IsolationLevel isolationLevel) =>
            new SqlCeTransaction(this, _inner.BeginTransaction(isolationLevel == IsolationLevel.Serializable ? isolationLevel : IsolationLevel.ReadCommitted));

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => BeginTransaction(isolationLevel);

        public object Clone() => new SqlCeConnection(_connectionString);

        protected override void Dispose(bool disposing)
        {
            if (disposing) _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
