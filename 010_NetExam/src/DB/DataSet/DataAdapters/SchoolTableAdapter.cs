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
    public class SchoolTableAdapter : TableAdapterBase<SchoolDataTable, Rows.SchoolRow> {

        public SchoolTableAdapter() : base("School") {
        }
    }
}
