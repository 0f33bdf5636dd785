namespace Dorleria.NetExam.DB
{
    using System;
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Core.Common;
    using System.Data.Entity.Core.EntityClient;
    using System.Data.Entity.Infrastructure;
    using System.Data.SQLite;
    using System.Data.SQLite.EF6;

    /// <summary>
    /// Registers the EF6 SQLite provider in code (there is no app.config). The netstandard System.Data.SQLite
    /// does not tell EF6 its factory, so the resolver below answers it.
    /// </summary>
    public class SqliteDbConfiguration : DbConfiguration, IDbProviderFactoryResolver
    {
        public SqliteDbConfiguration()
        {
            var provider = (DbProviderServices)((IServiceProvider)SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));

            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", provider);
            SetProviderServices("System.Data.SQLite.EF6", provider);
            SetProviderFactoryResolver(this);
        }

        public DbProviderFactory ResolveProviderFactory(DbConnection connection)
        {
            if (connection is SQLiteConnection) return SQLiteFactory.Instance;
            if (connection is EntityConnection) return EntityProviderFactory.Instance;
            throw new NotSupportedException(connection.GetType().FullName);
        }
    }
}
