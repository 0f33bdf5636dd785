/*
 * Turns the given string directly into a new, unopened SQLite connection, with no lookup in the
 * configuration file.
 */
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;

namespace Dorleria.NetExam.DB
{
    public class SqliteDatabaseConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            return new SQLiteConnection(nameOrConnectionString);
        }
    }
}
