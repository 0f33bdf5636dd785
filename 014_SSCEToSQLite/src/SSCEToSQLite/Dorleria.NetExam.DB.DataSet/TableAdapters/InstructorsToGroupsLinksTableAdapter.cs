/*
 * Table adapter for InstructorsToGroupsLinks; it adds nothing to TableAdapterBase beyond the table
 * name and the connection string.
 */
using System.ComponentModel;
using System.Data.Common;
using Dorleria.NetExam.DB.DataSet.Tables;
using Dorleria.NetExam.DB.DataSet.Tables.Rows;

namespace Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB;

[DataObject(true)]
public class InstructorsToGroupsLinksTableAdapter :
    TableAdapterBase<InstructorsToGroupsLinksDataTable, InstructorsToGroupsLinksRow>
{
    public InstructorsToGroupsLinksTableAdapter(string connectionString): base("InstructorsToGroupsLinks", connectionString) {
    }
}
