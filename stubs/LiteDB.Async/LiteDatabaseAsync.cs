// Stand-in for LiteDB.Async (not served): the async calls the catalogizer libraries make, each running the
// LiteDB 5 call it names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace LiteDB.Async
{
	public class LiteDatabaseAsync : IDisposable
	{
		private readonly LiteDatabase m_database;

		public LiteDatabaseAsync(ConnectionString connectionString, BsonMapper mapper = null)
		{
			m_database = new LiteDatabase(connectionString, mapper);
			FileStorage = new LiteStorageAsync<string>(m_database.FileStorage);
		}

		public LiteStorageAsync<string> FileStorage { get; }

		public LiteCollectionAsync<T> GetCollection<T>() => new LiteCollectionAsync<T>(m_database.GetCollection<T>());

		public void Dispose() => m_database.Dispose();
	}

	public class LiteCollectionAsync<T>
	{
		private readonly ILiteCollection<T> m_collection;

		public LiteCollectionAsync(ILiteCollection<T> collection) => m_collection = collection;

		public ILiteQueryableAsync<T> Query() => new LiteQueryableAsync<T>(m_collection.Query());
		public async Task<T> FindByIdAsync(BsonValue id) => m_collection.FindById(id);
		public async Task<IEnumerable<T>> FindAsync(Expression<Func<T, bool>> predicate, int skip = 0, int limit = int.MaxValue) => m_collection.Find(predicate, skip, limit).ToList();
		public async Task<BsonValue> InsertAsync(T entity) => m_collection.Insert(entity);
		public async Task<int> InsertBulkAsync(IEnumerable<T> entities, int batchSize = 5000) => m_collection.InsertBulk(entities, batchSize);
		public async Task<bool> UpdateAsync(T entity) => m_collection.Update(entity);
		public async Task<int> UpdateAsync(IEnumerable<T> entities) => m_collection.Update(entities);
		public async Task<int> DeleteManyAsync(Expression<Func<T, bool>> predicate) => m_collection.DeleteMany(predicate);
		public async Task<bool> EnsureIndexAsync<TKey>(Expression<Func<T, TKey>> keySelector, bool unique = false) => m_collection.EnsureIndex(keySelector, unique);
	}

	public interface ILiteQueryableAsync<T>
	{
		ILiteQueryableAsync<T> Where(Expression<Func<T, bool>> predicate);
		Task<List<T>> ToListAsync();
		Task<T> FirstOrDefaultAsync();
	}

	public class LiteQueryableAsync<T> : ILiteQueryableAsync<T>
	{
		private readonly ILiteQueryable<T> m_query;

		public LiteQueryableAsync(ILiteQueryable<T> query) => m_query = query;

		public ILiteQueryableAsync<T> Where(Expression<Func<T, bool>> predicate) => new LiteQueryableAsync<T>(m_query.Where(predicate));
		public async Task<List<T>> ToListAsync() => m_query.ToList();
		public async Task<T> FirstOrDefaultAsync() => m_query.FirstOrDefault();
	}

	public class LiteStorageAsync<TFileId>
	{
		private readonly ILiteStorage<TFileId> m_storage;

		public LiteStorageAsync(ILiteStorage<TFileId> storage) => m_storage = storage;

		public async Task<bool> ExistsAsync(TFileId id) => m_storage.Exists(id);
		public async Task<LiteFileInfo<TFileId>> DownloadAsync(TFileId id, Stream stream) => m_storage.Download(id, stream);
	}
}
