using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.SqlServerCompact;
using System.Data.SqlServerCe;
using Dorleria.NetExam.DB;

namespace SSCEToSQLiteMigrator.DB
{
    /// <summary>
    /// The EF6 providers of the migrator's two ends: SQLite, and SQL Server Compact for the source database.
    /// </summary>
    public class MigratorDbConfiguration : SqliteDbConfiguration, IDbProviderFactoryResolver
    {
        public MigratorDbConfiguration()
        {
            SetProviderFactory(SqlCeProviderServices.ProviderInvariantName, SqlCeProviderFactory.Instance);
            SetProviderServices(SqlCeProviderServices.ProviderInvariantName, SqlCeProviderServices.Instance);
            SetProviderFactoryResolver(this);
        }

        public new DbProviderFactory ResolveProviderFactory(DbConnection connection) =>
            connection is SqlCeConnection ? SqlCeProviderFactory.Instance : base.ResolveProviderFactory(connection);
    }
}
