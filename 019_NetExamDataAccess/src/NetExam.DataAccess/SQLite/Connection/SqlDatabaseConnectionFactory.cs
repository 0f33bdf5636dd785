/*
 * Sends every connection request to one SQLite factory, which is created once when the type
 * initializes and is then read-only.
 */
namespace Dorleria.NetExam.DB
{
    using System.Data.Common;
    using System.Data.Entity.Infrastructure;

    public class SqlDatabaseConnectionFactory
    {
        public static IDbConnectionFactory CurrentFactory { get; } = new SqliteDatabaseConnectionFactory();

        public static DbConnection CreateDbConnection(string connectionString)
        {
            return CurrentFactory.CreateConnection(connectionString);
        }
    }
}
