/*
 * Hands database creation to a new SqliteDatabaseCreatorWrapper on each call.
 */
namespace Dorleria.NetExam.DB
{
    using System.Data.Common;
    using System.Data.Entity.Infrastructure;

    public class SqlDatabaseCreator
    {
        public static void CreateIfNotExistDatabase(DbConnection connection, DbModel model)
        {
            new SqliteDatabaseCreatorWrapper().CreateDatabaseIfNotExist(connection, model);
        }
    }
}
