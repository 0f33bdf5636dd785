/*
 * Deduplication modes passed to the multi-database aggregate theme query.
 */
namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Models
{
    public enum EDeduplicationMode
    {
        None,
        Silent,
        Strict
    }
}
