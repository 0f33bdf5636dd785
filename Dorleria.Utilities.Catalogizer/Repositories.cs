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

public interface ICatalogRepository<TItem> : ICatalogReadOnlyRepository<TItem>
{
    Task AddAsync(TItem data);

    Task UpdateAsync(TItem data);

    Task AddRangeAsync(IReadOnlyList<TItem> dataList);

    Task UpdateRangeAsync(IReadOnlyList<TItem> dataList);

    Task RemoveRangeAsync(IReadOnlyList<Guid> idList);
}
