using Dorleria.NetExam.DB;

namespace Dorleria.NetExam.Infrastructure.SQLite.Sql
{
    /// <summary>
    /// Opens SQLite connections for the contexts (<c>SqlDatabaseConnectionFactory.Current</c>).
    /// </summary>
    public class SQLiteConnectionFactory : SqliteDatabaseConnectionFactory
    {
    }
}
