// Stand-in for Dorleria.EF.Common (the maker's library, not public): ISqlDatabaseCreator, the engine's schema creator.
using System.Data.Common;
using System.Data.Entity.Infrastructure;

namespace Dorleria.EF.Common
{
    public interface ISqlDatabaseCreator
    {
        void CreateDatabaseIfNotExist(DbConnection connection, DbModel model);
    }
}
