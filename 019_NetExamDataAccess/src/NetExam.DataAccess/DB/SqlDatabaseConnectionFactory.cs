/*
 * Connects Entity Framework 6 to SQLite and creates the schema. SqliteDbConfiguration registers
 * the SQLite factories and provider services, and SqlDatabaseConnectionFactory hands out
 * connections from one shared factory. SqlDatabaseCreator passes a built model to the wrapper,
 * which generates SQL with SQLite.CodeFirst and runs it statement by statement.
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Linq;
using SQLite.CodeFirst;

namespace NetExam.DataAccess.DB
{
    /// <summary>
    /// EF6 picks up a DbConfiguration subclass from the context's assembly, so this setup is in
    /// place before the first context is used.
    /// </summary>
    public class SqliteDbConfiguration : DbConfiguration
    {
        public SqliteDbConfiguration()
        {
            // To make EF 6 work with SQLite
            var provider = (DbProviderServices)((IServiceProvider)SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));

            // Both invariant names get the same factories and the same provider services, so a
            // configuration using either name resolves to SQLite.
            SetProviderFactory("System.Data.SQLite", System.Data.SQLite.SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", provider);
            SetProviderServices("System.Data.SQLite.EF6", provider);
        }
    }

    public class SqlDatabaseConnectionFactory
    {
        /// <summary>
        /// Created once and shared by every call; the connections it returns are not yet opened.
        /// </summary>
        public static IDbConnectionFactory CurrentFactory { get; } = new SqliteDatabaseConnectionFactory();
        public static DbConnection CreateDbConnection(string connectionString)
        {
            return CurrentFactory.CreateConnection(connectionString);
        }
    }

    public class SqlDatabaseCreator
    {
        public static void CreateIfNotExistDatabase(DbConnection connection, DbModel model)
        {
            new SqliteDatabaseCreatorWrapper().CreateDatabaseIfNotExist(connection, model);
        }
    }

    public class SqliteDatabaseConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            DbConnection connection = new SQLiteConnection(nameOrConnectionString);
            return connection;
        }
    }

    public class SqliteDatabaseCreatorWrapper
    {
        public void CreateDatabaseIfNotExist(DbConnection connection, System.Data.Entity.Infrastructure.DbModel model)
        {
            // The generated script is split on CRLF, and each non-blank line runs as its own
            // command, which assumes one statement per line.
            SqliteSqlGenerator generator = new SqliteSqlGenerator();
            string generatedSql = generator.Generate(model.StoreModel);
            var scripts = generatedSql.Split(new string[] { "\r\n" }, StringSplitOptions.None);

            // Records whether this method opened the connection, so the finally block closes it
            // only in that case and leaves a connection the caller opened still open.
            bool openedConnection = connection.State != System.Data.ConnectionState.Open;

            if (openedConnection)
            {
                connection.Open();
            }

            try
            {
                foreach (var script in scripts.Where(it => !string.IsNullOrWhiteSpace(it)))
                {
                    // An exception from a single statement is swallowed and the loop moves on to
                    // the next one, so the caller gets no sign of which statements failed.
                    try
                    {
                        using (DbCommand command = connection.CreateCommand())
                        {
                            command.CommandText = script;
                            command.ExecuteNonQuery();
                        }
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                if (openedConnection)
                {
                    connection.Close();
                }
            }
        }
    }
}
