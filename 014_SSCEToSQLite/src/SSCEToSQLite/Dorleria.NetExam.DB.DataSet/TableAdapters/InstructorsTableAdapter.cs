/*
 * Table adapter for Instructors that adds one bulk delete of non-admin rows to what
 * TableAdapterBase provides.
 */
using System.ComponentModel;
using System.Data.Common;
using System.Data.SqlServerCe;
using Dorleria.NetExam.DB.DataSet.Tables;
using Dorleria.NetExam.DB.DataSet.Tables.Rows;

namespace Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB;

[DataObject(true)]
public class InstructorsTableAdapter :
    TableAdapterBase<InstructorsDataTable, InstructorsRow>
{
    public InstructorsTableAdapter(string connectionString) : base("Instructors", connectionString) {
    }

    /// <summary>
    /// Runs under the adapter's Transaction and removes rows whose usertype differs from -1; rows
    /// with a NULL usertype stay, because NULL &lt;&gt; -1 is not true in SQL.
    /// </summary>
    internal void DeleteNonAdminUsers() {
        using var command = Connection.CreateCommand();
        command.Transaction = Transaction;
        command.CommandText = $"DELETE FROM {TableName} WHERE usertype <> -1";
        command.ExecuteNonQuery();
    }
}
