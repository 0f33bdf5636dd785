// Stand-in for SQL Server Compact 4.0's SqlCeTransaction (Windows-only, not served): an SQLite transaction.
namespace System.Data.SqlServerCe
{
    using System.Data.Common;
    using System.Data.SQLite;

    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection _connection;

        internal SqlCeTransaction(SqlCeConnection connection, SQLiteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        internal SQLiteTransaction Inner { get; }

        protected override DbConnection DbConnection => _connection;

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        public override void Commit() => Inner.Commit();

        public override void Rollback() => Inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
