// Stand-in for the maker's Dorleria.Utilities.DataAccessKit.LiteDb (not public): ILiteDatabaseProvider.
using LiteDB.Async;

namespace Dorleria.Utilities.DataAccessKit.LiteDb
{
	public interface ILiteDatabaseProvider
	{
		LiteDatabaseAsync GetDatabase();
	}
}
