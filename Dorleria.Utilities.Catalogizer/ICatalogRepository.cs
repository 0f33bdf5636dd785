/*
 * Adds writes to the read-only catalog repository: single and batch add and update, and batch
 * removal by id.
 */
namespace Dorleria.Catalogizer.Repositories;

public interface ICatalogRepository<TItem> : ICatalogReadOnlyRepository<TItem>
{
    Task AddAsync(TItem data);

    Task UpdateAsync(TItem data);

    Task AddRangeAsync(IReadOnlyList<TItem> dataList);

    Task UpdateRangeAsync(IReadOnlyList<TItem> dataList);

    Task RemoveRangeAsync(IReadOnlyList<Guid> idList);
}
