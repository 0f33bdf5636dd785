// Stand-in for SQL Server Compact 4.0's SqlCeDataAdapter (Windows-only, not served): fills and updates DataSets
// through SqlCeCommand.
namespace System.Data.SqlServerCe
{
    using System.Data.Common;

    /// <summary>
    /// This stub lacks the RowUpdating and RowUpdated events of SQL Server Compact's adapter.
    /// </summary>
    public sealed class SqlCeDataAdapter : DbDataAdapter
    {
        public SqlCeDataAdapter()
        {
        }

        public SqlCeDataAdapter(SqlCeCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection connection)
            : this(new SqlCeCommand(selectCommandText, connection))
        {
        }

        public new SqlCeCommand SelectCommand { get => (SqlCeCommand)base.SelectCommand; set => base.SelectCommand = value; }

        public new SqlCeCommand InsertCommand { get => (SqlCeCommand)base.InsertCommand; set => base.InsertCommand = value; }

        public new SqlCeCommand UpdateCommand { get => (SqlCeCommand)base.UpdateCommand; set => base.UpdateCommand = value; }

        public new SqlCeCommand DeleteCommand { get => (SqlCeCommand)base.DeleteCommand; set => base.DeleteCommand = value; }
    }
}
