// Stand-in for the maker's Dorleria.Utilities.DataAccessKit.LiteDb (not public): LiteQueryableAsyncExtensions.
using System;
using System.Linq.Expressions;
using LiteDB.Async;

namespace Dorleria.Utilities.DataAccessKit.LiteDb.Extensions
{
	public static class LiteQueryableAsyncExtensions
	{
		public static ILiteQueryableAsync<T> WhereIf<T>(this ILiteQueryableAsync<T> query, bool condition, Expression<Func<T, bool>> predicate)
			=> condition ? query.Where(predicate) : query;
	}
}
