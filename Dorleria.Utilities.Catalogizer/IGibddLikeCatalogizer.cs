/*
 * Catalogizer contract that adds no members to the read-only one it extends.
 */
using Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer.ReadOnlyCatalogizer;

namespace Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer
{
    public interface IGibddLikeCatalogizer : IGibddLikeReadOnlyCatalogizer
    {
    }
}
