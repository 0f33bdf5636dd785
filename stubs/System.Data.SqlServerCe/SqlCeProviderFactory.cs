// Stand-in for SQL Server Compact 4.0's SqlCeProviderFactory (Windows-only, not served), provider "System.Data.SqlServerCe.4.0".
namespace System.Data.SqlServerCe
{
    using System.Data.Common;

    public sealed class SqlCeProviderFactory : DbProviderFactory, IServiceProvider
    {
        public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();

        public override DbConnection CreateConnection() => new SqlCeConnection();

        public override DbCommand CreateCommand() => new SqlCeCommand();

        public override DbParameter CreateParameter() => new SqlCeParameter();

        public override DbDataAdapter CreateDataAdapter() => new SqlCeDataAdapter();

        public override DbConnectionStringBuilder CreateConnectionStringBuilder() => new SqlCeConnectionStringBuilder();

        /// <summary>
        /// Entity Framework gets services that emit SQLite SQL here, not the real provider's SQL
        /// Server Compact SQL.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType) =>
            serviceType == typeof(DbProviderServices) ? SqlCeProviderServices.Instance : null;
    }
}
