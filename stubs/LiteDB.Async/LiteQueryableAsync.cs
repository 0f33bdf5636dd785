// Stand-in for LiteDB.Async (not served): LiteQueryableAsync.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace LiteDB.Async
{
	public class LiteQueryableAsync<T> : ILiteQueryableAsync<T>
	{
		private readonly ILiteQueryable<T> m_query;

		public LiteQueryableAsync(ILiteQueryable<T> query) => m_query = query;

		public ILiteQueryableAsync<T> Where(Expression<Func<T, bool>> predicate) => new LiteQueryableAsync<T>(m_query.Where(predicate));
		public async Task<List<T>> ToListAsync() => m_query.ToList();
		public async Task<T> FirstOrDefaultAsync() => m_query.FirstOrDefault();
	}
}
