/*
 * Read-only catalogizer contract that declares no members of its own.
 */
namespace Dorleria.Utilities.Catalogizer.Dopog.Catalogizer
{
    public interface IDopogReadOnlyCatalogizer
    {
    }
}
