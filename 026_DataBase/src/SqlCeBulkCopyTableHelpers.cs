/*
 * Finds the index of a table's identity column and tests bulk-operation option flags.
 */
namespace Dorleria.NetExam.Infrastructure.SqlCE.Sql.SqlCe
{
	using System;
	using System.Collections.Generic;
	using System.Data.SqlServerCe;

	internal static class SqlCeBulkCopyTableHelpers
	{
		internal static int IdentityOrdinal(SqlCeConnection conn, SqlCeTransaction transaction, string tableName)
		{
			int result = -1;
			using (var cmd = AdoNetUtils.CreateCommand(conn, transaction, "SELECT ORDINAL_POSITION FROM information_schema.columns WHERE TABLE_NAME = @tableName AND AUTOINC_SEED IS NOT NULL", new KeyValuePair<string, object>("@tableName", (object)tableName ?? DBNull.Value)))
			{
				var obj = cmd.ExecuteScalar();
				// ORDINAL_POSITION is 1-based and becomes a 0-based index, so 3 gives 2. With no
				// identity column the scalar is null and the result stays -1.
				if (obj != null)
					result = (int)obj - 1;
			}
			return result;
		}

		internal static bool IsCopyOption(SqlCeBulkOperationOptions options, SqlCeBulkOperationOptions operationOption)
		{
			// Returns true only when all bits of operationOption are set in options.
			return (options & operationOption) == operationOption;
		}
	}
}
