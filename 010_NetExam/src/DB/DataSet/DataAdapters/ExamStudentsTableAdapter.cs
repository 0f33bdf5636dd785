using Dorleria.NetExam.DB.DataSet.Tables;
using System.ComponentModel;

namespace Dorleria.NetExam.DB.DataSet.DataAdapters {

    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [DataObject(true)]
    public class ExamStudentsTableAdapter : TableAdapterBase<ExamStudentsDataTable, Rows.ExamStudentsRow> {
        public ExamStudentsTableAdapter() : base("ExamStudents") {
        }
    }
}
