using Dorleria.Catalogizer.Repositories;
using Dorleria.Utilities.Catalogizer.Data;
using Dorleria.Utilities.Catalogizer.Data.Aggregate;
using Dorleria.Utilities.Catalogizer.SelfPropelled.Models;

namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Repository
{
    /// <summary>
    ///     Репозиторий БД, в которой лежит раздел или пакет категорий.
    /// </summary>
    public interface ICatalogRepositoryProxy<TItem>
    {
        ICatalogRepository<TItem> GetRepositoryBySectionStableId(Guid sectionStableId);

        ICatalogRepository<TItem> GetRepositoryByCategoryPackStableId(Guid categoryPackStableId);
    }

    public interface IFilesRepository
    {
        Task<byte[]> GetFileAsync(Guid sectionId, string path);
    }
}

namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Models
{
    public enum EDeduplicationMode
    {
        None,
        Silent,
        Strict
    }
}

namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer.MultiDatabaseReadOnlyCatalogizer
{
    public interface ISelfPropelledMultiDatabaseReadOnlyCatalogizer
    {
        Task<ImageInfo?> GetImageInfoBySectionIdAsync(Guid sectionId, Guid id);

        Task<List<ImageInfo>?> GetImageInfoListBySectionIdAsync(Guid sectionId, List<Guid> ids);

        Task<Ticket?> GetTicketBySectionAsync(Guid sectionId, Guid ticketId);

        Task<IReadOnlyList<Question>> GetQuestionListFromTicketBySectionIdAsync(Guid sectionId, Guid ticketId, string? search = null);

        Task<IReadOnlyList<Section>> GetSectionListByCategoryPackStableIdAsync(Guid categoryPackId, string? search = null);

        Task<IReadOnlyList<AggregateSection<AggregateTheme>>> GetAggregateSectionListWithAggregateThemesAsync(
            List<Guid> sectionStableIds, EDeduplicationMode deduplicationMode, string? search = null);
    }
}

namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer.MultiDatabaseReadOnlyCatalogizer.Delegates
{
    /// <summary>
    ///     Стратегия дедупликации общих разделов при загрузке списка разделов.
    /// </summary>
    public delegate IEnumerable<Task<AggregateSection<TAggregateTest>>> DeduplicateStrategy<TAggregateTest>(
        List<Guid> sectionStableIds,
        AggregateSectionLoader<TAggregateTest> aggregateSectionLoader,
        AggregateTestsLoader<TAggregateTest> aggregateTestsLoader)
        where TAggregateTest : IAggregateTest;
}

namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer.SingleDatabaseReadOnlyCatalogizer
{
    public interface ISelfPropelledSingleDatabaseReadOnlyCatalogizer
    {
    }
}

namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Services.ImageLoaderService
{
    public enum EImageSize
    {
        Large,
        Small,
        Preview
    }

    public interface IImageLoaderService
    {
    }
}

namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Services.ImageProviderService
{
    public interface IImageProviderService
    {
        Task<byte[]> GetImageAsync(Guid sectionId, string imagePath);
    }
}
