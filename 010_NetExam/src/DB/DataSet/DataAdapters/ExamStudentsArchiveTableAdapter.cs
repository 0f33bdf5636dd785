/*
 * Binds the ExamStudentsArchive table to the shared adapter base by table name alone;
 * DataObject(true) lists it as a designer data source.
 */
using System.ComponentModel;
using System.Data.SqlServerCe;
using Dorleria.NetExam.DB.DataSet.Tables;
using Dorleria.NetExam.Logging;
using Microsoft.SqlServer.Server;

namespace Dorleria.NetExam.DB.DataSet.DataAdapters {
    [DataObject(true)]
    public class ExamStudentsArchiveTableAdapter : TableAdapterBase<ExamStudentsArchiveDataTable, Rows.ExamStudentsArchiveRow>
    {
        public ExamStudentsArchiveTableAdapter() : base("ExamStudentsArchive")
        {
        }
    }
}
