/*
 * Builds the four LiteDB catalog repositories once from a single database provider and exposes
 * them as get-only properties. All four share that provider, and each gets its own new converter
 * instance.
 */
using Dorleria.Utilities.Catalogizer.LiteDB.Converters;
using Dorleria.Utilities.Catalogizer.LiteDB.Repositories;
using Dorleria.Utilities.DataAccessKit.LiteDb;

namespace Dorleria.Utilities.Catalogizer.LiteDB.Factories;

public sealed class LiteDbCatalogizerRepositories {
    public LiteDbCatalogizerRepositories(ILiteDatabaseProvider databaseProvider) {
        // Rejects a null provider here, before any repository is built.
        if (databaseProvider is null) {
            throw new ArgumentNullException(nameof(databaseProvider));
        }

        GroupRepository = new LiteDbGroupRepository(databaseProvider, new CatalogGroupConverter());
        LeafGroupRepository = new LiteDbLeafGroupRepository(databaseProvider, new CatalogLeafGroupConverter());
        QuestionRepository = new LiteDbQuestionRepository(databaseProvider, new CatalogQuestionConverter());
        ImageInfoRepository = new LiteDbImageInfoRepository(databaseProvider, new CatalogImageInfoConverter());
    }

    public LiteDbGroupRepository GroupRepository { get; }

    public LiteDbLeafGroupRepository LeafGroupRepository { get; }

    public LiteDbQuestionRepository QuestionRepository { get; }

    public LiteDbImageInfoRepository ImageInfoRepository { get; }
}
