/*
 * Stores catalog objects in a LiteDB collection of TDatabaseData. The injected converter turns
 * each object into its database form when writing and back when reading. When the repository is
 * built, it makes sure the StableId and ReplacedById indexes exist, once per element type, under a
 * per-type semaphore held in static fields. Derived classes supply the stable-id lookup, the
 * listing, and the search filter that GetListByStableIdListAsync adds to its query. Batch reads
 * return results in the order of the requested id list.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Dorleria.Catalogizer.Repositories;
using Dorleria.Utilities.Catalogizer.Data;
using Dorleria.Utilities.Catalogizer.LiteDB.Converters;
using Dorleria.Utilities.DataAccessKit.LiteDb;
using LiteDB;
using LiteDB.Async;
using RalveVex.SharedDTO.Versioning;

using ZLinq;
namespace Dorleria.Utilities.Catalogizer.LiteDB.Repositories.LiteDbCatalogRepositoryBase;

public abstract class LiteDbCatalogRepositoryBase<
	TCatalogData, TDatabaseData
>: ICatalogRepository<TCatalogData>
	where TCatalogData : VersioningObjectBase<TCatalogData>
	where TDatabaseData : VersioningElementBase
{
	private readonly ILiteDatabaseProvider m_databaseProvider;
	private readonly IDataConverter<TCatalogData, TDatabaseData> m_dataConverter;
	public abstract Task<TCatalogData> GetByStableIdAsync(Guid id);
	public abstract Task<IReadOnlyList<TCatalogData>> GetListAsync(
		string? search = null
	);

	/// <summary>
	/// Receives a query already limited to the requested stable ids and returns a narrowed query,
	/// which is run by ToListAsync afterwards.
	/// </summary>
	protected abstract ILiteQueryableAsync<TDatabaseData> ProcessSearch(
		ILiteQueryableAsync<TDatabaseData> collection, string? search
	);

	protected LiteDbCatalogRepositoryBase(
		ILiteDatabaseProvider databaseProvider,
		IDataConverter<TCatalogData, TDatabaseData> dataConverter
	)
	{
		m_databaseProvider = databaseProvider;
		m_dataConverter = dataConverter;

		// Blocks the constructor until the indexes exist, so every later call runs against an
		// indexed collection.
		EnsureIndexesCreated().GetAwaiter().GetResult();
	}

	/// <summary>
	/// Each closed generic type gets its own copy of this static set, and the only key ever added
	/// is typeof(TDatabaseData), so the set holds at most one entry.
	/// </summary>
	private static readonly HashSet<Type> s_initializedCollections = [];

	/// <summary>
	/// The semaphore has a count of 1 and stays in the dictionary, so every later initialization
	/// for this type waits on the same instance.
	/// </summary>
	private static readonly ConcurrentDictionary<Type, SemaphoreSlim> s_semaphoreEntry = new();

	private async Task EnsureIndexesCreated()
	{
		var type = typeof(TDatabaseData);

		if (s_initializedCollections.Contains(type))
		{
			return;
		}

		// 获取对应类型的信号量
		var semaphore = s_semaphoreEntry.GetOrAdd(type, _ => new SemaphoreSlim(1, 1));

		// 等待锁（类型级别锁）
		await semaphore.WaitAsync().ConfigureAwait(false);

		try
		{
			// 双重检查（防止等待期间其他线程已初始化）
			if (s_initializedCollections.Contains(type))
			{
				return;
			}

			var databaseProvider = m_databaseProvider.GetDatabase();

			var collectionAsync = databaseProvider.GetCollection<TDatabaseData>();

			await collectionAsync.EnsureIndexAsync(group => group.StableId).ConfigureAwait(false);
			await collectionAsync.EnsureIndexAsync(group => group.ReplacedById).ConfigureAwait(false);

			// The type is marked only after both index calls succeed. If either call throws, the
			// next construction tries again.
			s_initializedCollections.Add(type);
		}
		finally
		{
			semaphore.Release();
			// 不释放并从缓存中移除锁对象，因为还需要继续使用
		}
	}

	public async Task AddAsync(TCatalogData data)
	{
		var converted = m_dataConverter.ToDatabaseModel(data);

		await m_databaseProvider.GetDatabase()
			.GetCollection<TDatabaseData>()
			.InsertAsync(converted)
			.ConfigureAwait(false);
	}

	public async Task<TCatalogData?> GetByIdAsync(Guid id)
	{
		var result = await m_databaseProvider.GetDatabase()
			.GetCollection<TDatabaseData>()
			.FindByIdAsync(id)
			.ConfigureAwait(false);

		// FindByIdAsync matches the document's _id, and a miss yields null rather than an
		// exception.
		return result == null ? null : m_dataConverter.ToCatalogModel(result);
	}

	public async Task<IReadOnlyList<TCatalogData>> GetListByIdAsync(IReadOnlyList<Guid> ids)
	{
		var results = await m_databaseProvider.GetDatabase()
			.GetCollection<TDatabaseData>()
			.FindAsync(data => ids.Contains(data.Id), 0, ids.Count)
			.ConfigureAwait(false);

		var converted = results?.AsValueEnumerable()
			.Select(m_dataConverter.ToCatalogModel);

		if (converted == null)
		{
			return null!;
		}

		// Keying by Id puts the results back in request order and drops misses: for ids [B, A, C]
		// with C absent, the result is [B, A].
		var map = converted.Value
			.ToDictionary(x => x.Id);

		return ids.AsValueEnumerable()
			.Where(map.ContainsKey)
			.Select(id => map[id])
			.ToList();
	}

	public virtual async Task<IReadOnlyList<TCatalogData>> GetListByStableIdListAsync(IReadOnlyList<Guid> stableIdList, string? search = null)
	{
		var results = await ProcessSearch(
			m_databaseProvider.GetDatabase()
				.GetCollection<TDatabaseData>()
				.Query()
				.Where(it => stableIdList.Contains(it.StableId)),
			search
		).ToListAsync().ConfigureAwait(false);

		// A lookup is used because several versions can share a StableId. For stableIdList [S2,
		// S1] where S1 has v1 and v2, the output is S2's items, then v1 and v2 in query order.
		var dataMap = results.AsValueEnumerable()
			.Select(m_dataConverter.ToCatalogModel)
			.ToLookup(x => x.StableId);

		return stableIdList.AsValueEnumerable()
			.Where(dataMap.Contains)
			.SelectMany(id => dataMap[id])
			.ToList();
	}

	public async Task UpdateAsync(TCatalogData data)
	{
		var converted = m_dataConverter.ToDatabaseModel(data);

		var count = await m_databaseProvider.GetDatabase()
			.GetCollection<TDatabaseData>()
			.UpdateAsync(converted)
			.ConfigureAwait(false);
	}

	public async Task AddRangeAsync(IReadOnlyList<TCatalogData> dataList)
	{
		if (!dataList.Any())
		{
			return;
		}

		var dataCollection = m_databaseProvider.GetDatabase()
			.GetCollection<TDatabaseData>();

		var converted = dataList.Select(m_dataConverter.ToDatabaseModel);

		// Converts and inserts the list in batches of 5000 documents.
		await dataCollection.InsertBulkAsync(converted, 5000).ConfigureAwait(false);
	}

	public async Task UpdateRangeAsync(IReadOnlyList<TCatalogData> dataList)
	{
		if (!dataList.Any())
		{
			return;
		}

		var dataCollection = m_databaseProvider.GetDatabase()
			.GetCollection<TDatabaseData>();

		var converted = dataList.Select(m_dataConverter.ToDatabaseModel);

		// Each converted document is updated by its _id.
		await dataCollection.UpdateAsync(converted).ConfigureAwait(false);
	}

	public async Task RemoveRangeAsync(IReadOnlyList<Guid> idList)
	{
		// Returning on an empty list avoids sending a delete query with an empty Contains.
		if (!idList.Any())
		{
			return;
		}

		var dataCollection = m_databaseProvider.GetDatabase()
			.GetCollection<TDatabaseData>();

		await dataCollection.DeleteManyAsync(
			it => idList.Contains(it.Id)
		).ConfigureAwait(false);
	}
}
