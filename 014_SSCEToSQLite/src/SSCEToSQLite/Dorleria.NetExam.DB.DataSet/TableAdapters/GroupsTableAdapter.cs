/*
 * Table adapter for Groups; all of its behaviour comes from TableAdapterBase, which it configures
 * with the table name and a connection string.
 */
using System.ComponentModel;
using System.Data.Common;
using Dorleria.NetExam.DB.DataSet.Tables;
using Dorleria.NetExam.DB.DataSet.Tables.Rows;

namespace Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB;

[DataObject(true)]
public class GroupsTableAdapter :
    TableAdapterBase<GroupsDataTable, GroupsRow>
{
    public GroupsTableAdapter(string connectionString) : base("Groups", connectionString)
    {
    }
}
