/*
 * Adapts the Tickets table, inheriting the generated insert, update and delete commands and
 * replacing only the select. Its single select lists every reflected column and adds WHERE
 * [instructors_id] IS NOT NULL, so Fill loads only tickets that have an instructor id.
 */
using	System.Data;
using	System.Data.Common;
using	System.Text;
using	System.Data.SqlServerCe;
using	Dorleria.NetExam.DB.DataSet.Tables;
using	Dorleria.NetExam.DB.DataSet.Tables.Rows;

namespace Dorleria.NetExam.DB.DataSet.DataAdapters
{
	internal class TicketsTableAdapter : TableAdapterBase<TicketsDataTable, TicketsRow>
	{
		public TicketsTableAdapter() : base("Tickets") 
		{
		}

		protected override SqlCeCommand[] InitCommandCollection()
		{
			SqlCeCommand[] lCommands = new SqlCeCommand[] { new SqlCeCommand() };
			int pos = 0;
			// Connection is the base class's lazily created one unless it was set earlier.
			foreach (SqlCeCommand lCommand in lCommands) {
				lCommand.Connection = this.Connection;
				lCommand.CommandType = CommandType.Text;
			}
			StringBuilder lBuilder = new StringBuilder("SELECT ");
			bool first = true;
			foreach (string lColumn in Columns.Keys) {
				if (!first) lBuilder.Append(", ");
				lBuilder.Append("[").Append(lColumn).Append("]");
				first = false;
			}			
			lBuilder.Append(" FROM [").Append(TableName).Append("]");
			lBuilder.Append(" WHERE [instructors_id] IS NOT NULL");

			lCommands[pos].CommandText = lBuilder.ToString();
			return lCommands;
		}
	}
}
