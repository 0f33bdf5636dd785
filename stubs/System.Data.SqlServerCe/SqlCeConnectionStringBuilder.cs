// Stand-in for SQL Server Compact 4.0's SqlCeConnectionStringBuilder (Windows-only, not served).
namespace System.Data.SqlServerCe
{
    using System.Data.Common;

    /// <summary>
    /// This stub accepts any keyword through its base class, whereas SQL Server Compact's builder
    /// rejects unknown ones.
    /// </summary>
    public sealed class SqlCeConnectionStringBuilder : DbConnectionStringBuilder
    {
        public SqlCeConnectionStringBuilder()
        {
        }

        public SqlCeConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string DataSource { get => Get("Data Source"); set => this["Data Source"] = value; }

        public string Password { get => Get("Password"); set => this["Password"] = value; }

        public int MaxDatabaseSize { get => int.Parse(Get("Max Database Size") ?? "256"); set => this["Max Database Size"] = value; }

        public bool PersistSecurityInfo { get => bool.Parse(Get("Persist Security Info") ?? "False"); set => this["Persist Security Info"] = value; }

        private string Get(string key) => TryGetValue(key, out var value) ? value?.ToString().Trim() : null;
    }
}
