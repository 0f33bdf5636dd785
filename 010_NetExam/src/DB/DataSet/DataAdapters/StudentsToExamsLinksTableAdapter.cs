/*
 * Maps the StudentsToExamsLinks table to its typed table and row types; command and query
 * behaviour is inherited from TableAdapterBase.
 */
using Dorleria.NetExam.DB.DataSet.Tables;
using System.Data.SqlServerCe;
using Dorleria.NetExam.DB.DataSet.Tables.Rows;
using Dorleria.NetExam.Logging;
using ReportsWebServer.Entities;

namespace Dorleria.NetExam.DB.DataSet.DataAdapters {
    internal class StudentsToExamsLinksTableAdapter : TableAdapterBase<StudentsToExamsLinksDataTable, Rows.StudentsToExamsLinksRow> {

        public StudentsToExamsLinksTableAdapter() : base("StudentsToExamsLinks") {
        }
    }
}
