namespace Dorleria.Catalogizer.Repositories;

/// <summary>
///     Чтение версионных элементов каталога (все версии; <see cref="GetByStableIdAsync"/> — текущая).
/// </summary>
public interface ICatalogReadOnlyRepository<TItem>
{
    Task<IReadOnlyList<TItem>> GetListAsync(string? search = null);

    Task<IReadOnlyList<TItem>> GetListByStableIdListAsync(IReadOnlyList<Guid> stableIdList, string? search = null);

    Task<IReadOnlyList<TItem>> GetListByIdAsync(IReadOnlyList<Guid> ids);

    Task<TItem> GetByIdAsync(Guid id);

    Task<TItem> GetByStableIdAsync(Guid id);
}
