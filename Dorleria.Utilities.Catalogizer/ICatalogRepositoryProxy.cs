using Dorleria.Catalogizer.Repositories;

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
}
