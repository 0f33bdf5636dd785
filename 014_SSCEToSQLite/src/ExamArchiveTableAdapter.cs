/*
 * Saves ExamArchive rows after matching schema versions: Update compares the table's Version with
 * the one given to the constructor, lets the side with the higher version drive an upgrade, then
 * hands off to the base save.
 */
using Dorleria.RalviDor.DB.DataSet.Tables.Rows;
using Dorleria.RalviDor.DB.DataSet.Tables;
using System.Data.SqlServerCe;
using System.Data;

namespace Dorleria.RalviDor.DB.DataSet.DataAdapters {
    /// <summary>
    /// Represents the connection and commands used to retrieve and save data. 
    /// </summary>
    internal class ExamArchiveTableAdapter : TableAdapterBase<ExamArchiveDataTable, ExamArchiveRow> {

        private readonly int _version;

        public ExamArchiveTableAdapter(int version, string connectionString)
            : base("ExamArchive", connectionString) {
            _version = version;
        }

		/// <summary>
		/// With table version 3 and adapter version 2, the adapter's own upgrade runs. Equal
		/// versions skip both upgrades.
		/// </summary>
		public override int Update(ExamArchiveDataTable dataTable) {
            if(dataTable.Version > _version)
                UpdateDataSchema();
            else if(dataTable.Version < _version)
                dataTable.UpdateDataSchema();
			return base.Update(dataTable);
		}

        private void UpdateDataSchema() {
        }
	}
}
