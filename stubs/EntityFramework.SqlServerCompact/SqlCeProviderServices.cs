// Stand-in for EntityFramework.SqlServerCompact's SqlCeProviderServices (not served): the EF6 provider of
// "System.Data.SqlServerCe.4.0". The stand-in's files are SQLite files, so the SQL and the type manifest are
// SQLite's (System.Data.SQLite.EF6); each command is handed over as a SqlCeCommand.
namespace System.Data.Entity.SqlServerCompact
{
    using System.Data.Common;
    using System.Data.Entity.Core.Common;
    using System.Data.Entity.Core.Common.CommandTrees;
    using System.Data.SQLite;
    using System.Data.SQLite.EF6;
    using System.Data.SqlServerCe;

    public sealed class SqlCeProviderServices : DbProviderServices
    {
        public const string ProviderInvariantName = "System.Data.SqlServerCe.4.0";

        public static readonly SqlCeProviderServices Instance = new SqlCeProviderServices();

        private static readonly DbProviderServices Sqlite =
            (DbProviderServices)((IServiceProvider)SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));

        private SqlCeProviderServices()
        {
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            using (var sqlite = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = connection.DataSource }.ConnectionString))
                return Sqlite.GetProviderManifestToken(sqlite);
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => Sqlite.GetProviderManifest(manifestToken);

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var sqlite = Sqlite.CreateCommandDefinition(providerManifest, commandTree).CreateCommand();
            var command = new SqlCeCommand(sqlite.CommandText) { CommandType = sqlite.CommandType };
            foreach (DbParameter p in sqlite.Parameters)
                command.Parameters.Add(new SqlCeParameter { ParameterName = p.ParameterName, DbType = p.DbType, Direction = p.Direction, IsNullable = p.IsNullable, Size = p.Size, Value = p.Value });
            return CreateCommandDefinition(command);
        }
    }
}
