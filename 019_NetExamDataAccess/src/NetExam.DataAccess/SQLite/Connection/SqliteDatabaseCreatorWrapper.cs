/*
 * Creates the tables: SQLite.CodeFirst renders the store model as a script, which is split on CRLF
 * into single-line statements and run one by one.
 */
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Linq;

using SQLite.CodeFirst;

namespace Dorleria.NetExam.DB
{
    public class SqliteDatabaseCreatorWrapper
    {
        public void CreateDatabaseIfNotExist(DbConnection connection, DbModel model)
        {
            var generator = new SqliteSqlGenerator(null);

            var query = generator.Generate(model.StoreModel);

            var spattedQueies = query.Split(new[] { "\r\n" }, System.StringSplitOptions.None);

            // Opens the connection only if it is not already open, and leaves it open afterwards
            // for the context.
            if (connection.State != System.Data.ConnectionState.Open) connection.Open();

            // Blank lines are skipped. Any exception from one statement is swallowed and the loop
            // goes on, so each remaining statement still runs.
            foreach (var tableCreationQuery in spattedQueies.Where(it => !string.IsNullOrWhiteSpace(it)))
            {
                try
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = tableCreationQuery;
                        command.ExecuteNonQuery();
                    }
                }
                catch
                {
                }
            }
        }
    }
}
