/*
 * Single-database read-only catalogizer contract that declares no members of its own.
 */
namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer.SingleDatabaseReadOnlyCatalogizer
{
    public interface ISelfPropelledSingleDatabaseReadOnlyCatalogizer
    {
    }
}
