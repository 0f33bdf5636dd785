/*
 * Reads the column metadata for one table from information_schema.columns in ordinal order. It
 * yields one entry per column with the upper-cased name, whether the column is nullable and
 * whether it has a default.
 */
namespace Dorleria.NetExam.Infrastructure.SqlCE.Sql.SqlCe
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlServerCe;
	using System.Globalization;
	using System.Text;

	internal sealed class DestinationTableDefaultMetadata
	{
		public string ColumnName { get; set; }

		public bool IsNullable { get; set; }

		public bool HasDefault { get; set; }

		public DestinationTableDefaultMetadata(IDataReader reader)
		{
			ColumnName = (reader.GetString(0) ?? string.Empty).ToUpper(CultureInfo.InvariantCulture);
			// Is_Nullable holds text such as YES or NO, so it is compared against YES ignoring
			// case.
			IsNullable = reader.GetString(1).Equals("YES", StringComparison.OrdinalIgnoreCase);
			HasDefault = reader.GetBoolean(2);
		}

		public static List<DestinationTableDefaultMetadata> GetDataForTable(SqlCeConnection conn, SqlCeTransaction transaction, string tableName)
		{
			var result = new List<DestinationTableDefaultMetadata>();
			
			// A null table name is sent as DBNull. SequentialAccess requires columns to be read in
			// order, and the constructor does this by reading 0, 1, then 2.
			using (var cmd = AdoNetUtils.CreateCommand(conn, transaction, "SELECT Column_Name, Is_Nullable, Column_HasDefault FROM information_schema.columns WHERE TABLE_NAME = @tableName ORDER BY Ordinal_Position;", new KeyValuePair<string, object>("@tableName", (object)tableName ?? DBNull.Value)))
			using (var reader = cmd.ExecuteReader(CommandBehavior.SingleResult | CommandBehavior.SequentialAccess))
			{
				while (reader.Read())
				{
					result.Add(new DestinationTableDefaultMetadata(reader));
				}
			}

			return result;
		}
	}
}
