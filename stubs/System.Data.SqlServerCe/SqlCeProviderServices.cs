// Stand-in for SQL Server Compact 4.0's Entity Framework 4 provider (System.Data.Entity's DbProviderServices of
// "System.Data.SqlServerCe.4.0"; Windows-only, not served): the stand-in's files are SQLite files, so the SQL and the
// type manifest are those of System.Data.SQLite.Linq; each command is handed over as a SqlCeCommand.
namespace System.Data.SqlServerCe
{
    using System.Data.Common;
    using System.Data.Common.CommandTrees;
    using System.Linq;
    using System.Reflection;

    internal sealed class SqlCeProviderServices : DbProviderServices
    {
        public static readonly SqlCeProviderServices Instance = new SqlCeProviderServices();

        private static readonly DbProviderServices Sqlite = (DbProviderServices)Type
            .GetType("System.Data.SQLite.Linq.SQLiteProviderServices, System.Data.SQLite.Linq", true)
            .GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .First(f => typeof(DbProviderServices).IsAssignableFrom(f.FieldType))
            .GetValue(null);

        protected override string GetDbProviderManifestToken(DbConnection connection) => "4.0";

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => Sqlite.GetProviderManifest("DateTimeFormat=ISO8601;BinaryGUID=True");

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
