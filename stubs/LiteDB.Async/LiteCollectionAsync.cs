// Stand-in for LiteDB.Async (not served): LiteCollectionAsync.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace LiteDB.Async
{
	public class LiteCollectionAsync<T>
	{
		private readonly ILiteCollection<T> m_collection;

		public LiteCollectionAsync(ILiteCollection<T> collection) => m_collection = collection;

		public ILiteQueryableAsync<T> Query() => new LiteQueryableAsync<T>(m_collection.Query());
		/// <summary>
		/// Each call runs synchronously on the caller's thread and returns a completed task, where
		/// LiteDB.Async queues calls to its own background thread.
		/// </summary>
		public async Task<T> FindByIdAsync(BsonValue id) => m_collection.FindById(id);
		public async Task<IEnumerable<T>> FindAsync(Expression<Func<T, bool>> predicate, int skip = 0, int limit = int.MaxValue) => m_collection.Find(predicate, skip, limit).ToList();
		public async Task<BsonValue> InsertAsync(T entity) => m_collection.Insert(entity);
		public async Task<int> InsertBulkAsync(IEnumerable<T> entities, int batchSize = 5000) => m_collection.InsertBulk(entities, batchSize);
		public async Task<bool> UpdateAsync(T entity) => m_collection.Update(entity);
		public async Task<int> UpdateAsync(IEnumerable<T> entities) => m_collection.Update(entities);
		public async Task<int> DeleteManyAsync(Expression<Func<T, bool>> predicate) => m_collection.DeleteMany(predicate);
		public async Task<bool> EnsureIndexAsync<TKey>(Expression<Func<T, TKey>> keySelector, bool unique = false) => m_collection.EnsureIndex(keySelector, unique);
	}
}
