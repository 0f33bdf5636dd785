/*
 * Builds the single select command for the Tickets table, naming every key of Columns in brackets
 * and keeping only rows whose instructors_id is not null.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Linq;
using System.Text;
using Dorleria.NetExam.DB.DataSet.DBDataSetTableAdapters;


namespace Dorleria.NetExam.DB.DataSet.DataAdapters
{
	internal class TicketsTableAdapter : TableAdapterBase<TicketsDataTable, TicketsRow>
	{
		public TicketsTableAdapter(String connectionString)
			: base("Tickets", connectionString) {
		}

		protected override SqlCeCommand[] InitCommandCollection() {
			var selectCommand = new SqlCeCommand
				{
					Connection = this.Connection,
					CommandType = CommandType.Text
				};
			var commandText = new StringBuilder("SELECT ");
			bool isFirst = true;
			foreach (String col in Columns.Keys)
			{
				// A separator goes before every column except the first, so columns a and b give
				// "SELECT [a], [b] FROM [Tickets]" before the filter is appended.
				if (!isFirst)
				{
					commandText.Append(", ");
				}
				commandText
					.Append("[")
					.Append(col)
					.Append("]");
				isFirst = false;
			}
			commandText.Append(" FROM [").Append(this.TableName).Append("]");
			commandText
				.Append(" WHERE [instructors_id] IS NOT NULL");
			selectCommand.CommandText = commandText.ToString();
			// The collection holds only this select command.
			return new[] { selectCommand };
		}
	}
}
