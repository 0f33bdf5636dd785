using Dorleria.NetExam.DB.DataSet.Tables;

namespace Dorleria.NetExam.DB.DataSet.DataAdapters {

    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    internal class StudentsToExamsLinksArchiveTableAdapter: TableAdapterBase<StudentsToExamsLinksArchiveDataTable, Rows.StudentsToExamsLinksArchiveRow> {

        /// <summary>
        /// All commands come from the base class. Only the table name is set here.
        /// </summary>
        public StudentsToExamsLinksArchiveTableAdapter() : base("StudentsToExamsLinksArchive") {
        }
    }
}
