/*
 * Binds the Groups table to the shared adapter base by passing its table name, adding no commands
 * of its own.
 */
using System.ComponentModel;
using System.Data;
using System.Data.SqlServerCe;
using Dorleria.NetExam.DB.DataSet.Tables;
using Dorleria.NetExam.Logging;


namespace Dorleria.NetExam.DB.DataSet.DataAdapters {
    [DataObject(true)]
    public class GroupsTableAdapter : TableAdapterBase<GroupsDataTable, Rows.GroupsRow> {
        public GroupsTableAdapter() : base("Groups") {
        }
    }
}
