// Stand-in for Dorleria.EF.Common's SqlDatabaseCreator (the maker's library, not public): the engine's schema
// creator that the contexts call when EF builds their model; the program sets it at start.
using System.Data.Common;
using System.Data.Entity.Infrastructure;

namespace Dorleria.EF.Common
{
    public static class SqlDatabaseCreator
    {
        public static ISqlDatabaseCreator Current { get; set; }
    }
}
