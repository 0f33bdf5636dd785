// Stand-in for Dorleria.EF.Common's IDbSchemaProvider (the maker's library, not public): marks a table
// configuration whose columns the SQL CE schema check compares with the database.
namespace Dorleria.EF.Common
{
    public interface IDbSchemaProvider
    {
    }
}
