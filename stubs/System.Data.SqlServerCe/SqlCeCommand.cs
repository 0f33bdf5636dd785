// Stand-in for SQL Server Compact 4.0's SqlCeCommand (Windows-only, not served): runs its text on SQLite.
namespace System.Data.SqlServerCe
{
    using System.Data.Common;
    using System.Data.SQLite;

    public sealed class SqlCeCommand : DbCommand, ICloneable
    {
        private readonly SQLiteCommand _inner;
        private SqlCeConnection _connection;
        private SqlCeTransaction _transaction;

        public SqlCeCommand() : this(new SQLiteCommand())
        {
        }

        public SqlCeCommand(string commandText) : this()
        {
            CommandText = commandText;
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection) : this(commandText)
        {
            Connection = connection;
        }

        private SqlCeCommand(SQLiteCommand inner)
        {
            _inner = inner;
            Parameters = new SqlCeParameterCollection(inner.Parameters);
        }

        /// <summary>
        /// The text goes to SQLite unchanged, so it must be SQL that SQLite accepts. SQL Server
        /// Compact's own dialect is not translated.
        /// </summary>
        public override string CommandText { get => _inner.CommandText; set => _inner.CommandText = value; }

        public override int CommandTimeout { get => _inner.CommandTimeout; set => _inner.CommandTimeout = value; }

        public override CommandType CommandType { get => _inner.CommandType; set => _inner.CommandType = value; }

        public override UpdateRowSource UpdatedRowSource { get => _inner.UpdatedRowSource; set => _inner.UpdatedRowSource = value; }

        public override bool DesignTimeVisible { get; set; }

        public new SqlCeConnection Connection
        {
            get => _connection;
            set
            {
                _connection = value;
                _inner.Connection = value?.Inner;
            }
        }

        protected override DbConnection DbConnection { get => Connection; set => Connection = (SqlCeConnection)value; }

        public new SqlCeTransaction Transaction
        {
            get => _transaction;
            set
            {
                _transaction = value;
                _inner.Transaction = value?.Inner;
            }
        }

        protected override DbTransaction DbTransaction { get => Transaction; set => Transaction = (SqlCeTransaction)value; }

        public new SqlCeParameterCollection Parameters { get; }

        protected override DbParameterCollection DbParameterCollection => Parameters;

        public new SqlCeParameter CreateParameter() => new SqlCeParameter();

        protected override DbParameter CreateDbParameter() => CreateParameter();

        public override void Cancel() => _inner.Cancel();

        public override void Prepare() => Run(() => { _inner.Prepare(); return 0; });

        public override int ExecuteNonQuery() => Run(_inner.ExecuteNonQuery);

        public override object ExecuteScalar() => Run(_inner.ExecuteScalar);

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Run(() => _inner.ExecuteReader(behavior));

        public object Clone()
        {
            var clone = new SqlCeCommand((SQLiteCommand)_inner.Clone());
            clone._connection = _connection;
            clone._transaction = _transaction;
            return clone;
        }

        private T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SQLiteException e)
            {
                // Callers see SQLite's error message here rather than the message SQL Server
                // Compact would give.
                throw new SqlCeException(e.Message, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
