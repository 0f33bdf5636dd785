/*
 * Builds a read-only GIBDD catalogizer backed by LiteDB repositories from a single database
 * provider. Create returns an uninitialized instance, and CreateInitializedAsync wraps Create and
 * awaits InitializeAsync, so callers get a ready instance typed as the interface.
 */
using System.Threading.Tasks;

using Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer.ReadOnlyCatalogizer.Gibdd;
using Dorleria.Utilities.Catalogizer.LiteDB.Factories;
using Dorleria.Utilities.DataAccessKit.LiteDb;

namespace Dorleria.Utilities.Catalogizer.LiteDB.GibddLikeProducts.Factories
{
    public static class GibddReadOnlyCatalogizerFactory
    {
        /// <summary>
        /// Default for both factory methods' rootGroupName, so callers that omit it get this root
        /// group.
        /// </summary>
        public const string DefaultRootGroupName = "Теоретический экзамен в ГИБДД. Сетевая версия.";

        public static GibddReadOnlyCatalogizer Create(
            ILiteDatabaseProvider databaseProvider,
            string rootGroupName = DefaultRootGroupName)
        {
            // One repositories object supplies all four repositories, so they share the same
            // database provider.
            LiteDbCatalogizerRepositories repositories = new LiteDbCatalogizerRepositories(databaseProvider);

            return new GibddReadOnlyCatalogizer(
                repositories.GroupRepository,
                repositories.LeafGroupRepository,
                repositories.QuestionRepository,
                repositories.ImageInfoRepository,
                rootGroupName);
        }

        public static async Task<Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer.ReadOnlyCatalogizer.IGibddLikeReadOnlyCatalogizer> CreateInitializedAsync(
            ILiteDatabaseProvider databaseProvider,
            string rootGroupName = DefaultRootGroupName)
        {
            GibddReadOnlyCatalogizer catalogizer = Create(databaseProvider, rootGroupName);
            // The instance is returned only after initialization finishes, and any exception from
            // InitializeAsync propagates to the caller.
            await catalogizer.InitializeAsync().ConfigureAwait(false);

            return catalogizer;
        }
    }
}
