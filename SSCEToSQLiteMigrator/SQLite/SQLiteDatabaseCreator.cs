using Dorleria.EF.Common;
using Dorleria.NetExam.DB;

namespace Dorleria.NetExam.Infrastructure.SQLite.Sql
{
    /// <summary>
    /// Creates the tables of a context's model that the SQLite file lacks (<c>SqlDatabaseCreator.Current</c>).
    /// </summary>
    public class SQLiteDatabaseCreator : SqliteDatabaseCreatorWrapper, ISqlDatabaseCreator
    {
    }
}
