/*
 * Versioned catalog group record holding a name, a description and the Guid lists of its child
 * groups and child leaf groups; the constructor sets only the two strings, leaving both lists null
 * until assigned.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dorleria.Utilities.Catalogizer.Data.Catalog;

[SuppressMessage("Maintainability", "CA1515:Consider making public types internal",
    Justification = "There is no valid reason to make this type internal")]
public record CatalogGroup : VersioningObjectBase<CatalogGroup>
{
    public string Name { get; set; }

    public string Description { get; set; }

    public List<Guid> ChildGroups { get; set; }

    public List<Guid> ChildLeafGroups { get; set; }

    public CatalogGroup()
    {
        Name = string.Empty;
        Description = string.Empty;
    }
}
