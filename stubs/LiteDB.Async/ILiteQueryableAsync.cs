// Stand-in for LiteDB.Async (not served): ILiteQueryableAsync.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace LiteDB.Async
{
	public interface ILiteQueryableAsync<T>
	{
		ILiteQueryableAsync<T> Where(Expression<Func<T, bool>> predicate);
		Task<List<T>> ToListAsync();
		Task<T> FirstOrDefaultAsync();
	}
}
