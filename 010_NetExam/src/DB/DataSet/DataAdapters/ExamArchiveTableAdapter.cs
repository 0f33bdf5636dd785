using Dorleria.NetExam.DB.DataSet.Tables;
using Rows = Dorleria.NetExam.DB.DataSet.Tables.Rows;

namespace Dorleria.NetExam.DB.DataSet.DataAdapters {

    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    internal class ExamArchiveTableAdapter : TableAdapterBase<ExamArchiveDataTable, Rows.ExamArchiveRow> {

        public ExamArchiveTableAdapter() : base("ExamArchive") {
        }
    }
}
