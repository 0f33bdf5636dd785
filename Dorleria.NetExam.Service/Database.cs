/*
 * Holds one static Entity Framework context for the database path in the service settings. Each
 * construction recomputes the connection string and rebuilds the context only when none exists or
 * the path changed; Reload refreshes tracked entities from the file.
 */
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Settings;

namespace Dorleria.NetExam.DB
{
    public class Database
    {
        private static string s_connectionString;

        public Database()
        {
            var connectionString = DefaultConfiguration.GetConnectionString(ServiceSettings.Current.DBPath);
            // Two instances with the same DBPath share one context; a new path disposes the old
            // context first.
            if (DbEntity != null && connectionString == s_connectionString)
                return;
            DbEntity?.Dispose();
            DbEntity = new NetExamDbContext(s_connectionString = connectionString);
        }

        /// <summary>
        /// Static, so every caller shares it; it is null until the first Database is constructed.
        /// </summary>
        public static INetExamDbContext DbEntity { get; private set; }

        /// <summary>After the file was replaced (restore): the tracked entities take the values of the file; those it lacks are dropped.</summary>
        public static void Reload()
        {
            var context = ((IObjectContextAdapter)DbEntity).ObjectContext;
            var entities = context.ObjectStateManager.GetObjectStateEntries(EntityState.Modified | EntityState.Unchanged | EntityState.Deleted)
                .Where(e => e.Entity != null).Select(e => e.Entity).ToList();
            // StoreWins overwrites current values with those in the file; Added entries are not
            // collected, as the file has no rows for them.
            context.Refresh(RefreshMode.StoreWins, entities);
        }
    }
}
