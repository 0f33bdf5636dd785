using System.ComponentModel;
using Dorleria.NetExam.DB.DataSet.Tables;

namespace Dorleria.NetExam.DB.DataSet.DataAdapters {
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [DataObject(true)]
    public class ExamTableAdapter : TableAdapterBase<ExamDataTable, Rows.ExamRow> {

        public ExamTableAdapter() : base("Exam") {
        }
    }
}
