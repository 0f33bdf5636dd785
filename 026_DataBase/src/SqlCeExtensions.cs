/*
 * Copies rows from a data reader into a named table with SqlCeBulkCopy inside the given
 * transaction. It returns the value that WriteToServer reports.
 */
namespace Dorleria.NetExam.Infrastructure.SqlCE.Sql.SqlCe
{
	using System.Data;
	using System.Data.SqlServerCe;

	internal static class SqlCeExtensions
	{
		public static int DoBulkCopy(this SqlCeConnection targetConnection, SqlCeTransaction transaction, string tableName, bool keepNulls, bool skipFailedRows,
			IDataReader sourceReader)
		{
			// Default is the base value, and each flag is OR-ed in only when its argument is true,
			// so two false arguments leave Default.
			SqlCeBulkOperationOptions options = SqlCeBulkOperationOptions.Default;
			if(keepNulls)
				options |= SqlCeBulkOperationOptions.KeepNulls;
			if(skipFailedRows)
				options |= SqlCeBulkOperationOptions.SkipFailureRows;
			using(var bulkcopy = new SqlCeBulkCopy(targetConnection, options, transaction))
			{
				bulkcopy.DestinationTableName = tableName;
				return bulkcopy.WriteToServer(sourceReader);
			}
		}
	}
}
