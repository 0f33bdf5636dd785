/*
 * Maps the Instructors table and adds one bulk delete that runs inside the adapter's current
 * Transaction.
 */
using System.ComponentModel;
using System.Data;
using System.Data.SqlServerCe;
using Dorleria.NetExam.DB.DataSet.Tables;
using Dorleria.NetExam.Logging;

namespace Dorleria.NetExam.DB.DataSet.DataAdapters {
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [DataObject(true)]
    public class InstructorsTableAdapter : TableAdapterBase<InstructorsDataTable, Rows.InstructorsRow> {

        public InstructorsTableAdapter() : base("Instructors") {
        }

        internal void DeleteNonAdminUsers() {
            using (var command = Connection.CreateCommand()) {
                command.Transaction = Transaction;
                // Removes every row whose usertype is not -1; rows holding -1, and under SQL
                // comparison rules rows with a NULL usertype, are kept.
                command.CommandText = @"DELETE FROM " + TableName + " WHERE usertype <> -1";
                command.ExecuteNonQuery();
            }

        }
    }
}
