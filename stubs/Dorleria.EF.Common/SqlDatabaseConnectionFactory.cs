// Stand-in for Dorleria.EF.Common's SqlDatabaseConnectionFactory (the maker's library, not public): the engine's
// connection factory that the contexts use for a connection string; the program sets it at start.
namespace Dorleria.EF.Common
{
    using System.Data.Entity.Infrastructure;

    public static class SqlDatabaseConnectionFactory
    {
        public static IDbConnectionFactory Current { get; set; }
    }
}
