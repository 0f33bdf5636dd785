/*
 * Builds read-only catalogizers backed by LiteDB. A private helper wires four repositories, all
 * taken from one LiteDbCatalogizerRepositories instance over the given provider, into a
 * DopogReadOnlyCatalogizer. The public methods return it either as built or after awaiting its
 * InitializeAsync.
 */
using System;
using System.Threading.Tasks;
using Dorleria.Utilities.Catalogizer.Dopog.Catalogizer;
using Dorleria.Utilities.Catalogizer.LiteDB.Factories;
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using Dorleria.Utilities.DataAccessKit.LiteDb;

namespace Dorleria.Utilities.Catalogizer.LiteDB.Dopog.Factories
{
    public static class DopogReadOnlyCatalogizerFactory
    {
        /// <summary>
        /// Returns the catalogizer without calling InitializeAsync, leaving that step to the
        /// caller.
        /// </summary>
        public static IDopogReadOnlyCatalogizer Create(ILiteDatabaseProvider databaseProvider)
        {
            var catalogizer = CreateCatalogizer(databaseProvider);
            return catalogizer;
        }

        public static async Task<IDopogReadOnlyCatalogizer> CreateInitializedAsync(ILiteDatabaseProvider databaseProvider)
        {
            var catalogizer = CreateCatalogizer(databaseProvider);
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // captured context.
            await catalogizer.InitializeAsync().ConfigureAwait(continueOnCapturedContext: false);
            return catalogizer;
        }

        private static DopogReadOnlyCatalogizer CreateCatalogizer(ILiteDatabaseProvider databaseProvider)
        {
            // The group, leaf group, question and image info repositories all share this one
            // repository set, so they all use the same database provider.
            var repositoryFactory = new LiteDbCatalogizerRepositories(databaseProvider);
            DopogReadOnlyCatalogizer catalogizer = new DopogReadOnlyCatalogizer(repositoryFactory.GroupRepository, repositoryFactory.LeafGroupRepository, repositoryFactory.QuestionRepository, repositoryFactory.ImageInfoRepository);
            return catalogizer;
        }
    }
}
