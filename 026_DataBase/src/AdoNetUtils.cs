/*
 * Builds plain-text ADO.NET commands on a given connection, adding one named parameter per
 * key/value pair in array order. The caller owns and must dispose the returned command.
 */
namespace Dorleria.NetExam.Infrastructure.SqlCE.Sql.SqlCe
{
	using System.Collections.Generic;
	using System.Data;

	internal static class AdoNetUtils
	{
		internal static IDbCommand CreateCommand(IDbConnection cn, IDbTransaction transaction, string sql, params KeyValuePair<string, object>[] parameters)
		{
			var cmd = cn.CreateCommand();
			cmd.CommandText = sql;
			cmd.CommandType = CommandType.Text;
			AddParameters(cmd, parameters);
			
			// A null transaction leaves the command's Transaction property unset.
			if (transaction != null)
				cmd.Transaction = transaction;
			
			return cmd;
		}

		private static void AddParameters(IDbCommand cmd, params KeyValuePair<string, object>[] parameters)
		{
			foreach (var pair in parameters)
			{
				var param = cmd.CreateParameter();
				param.ParameterName = pair.Key;
				param.Value = pair.Value;
				cmd.Parameters.Add(param);
			}
		}
	}
}
