/*
 * Versioned record of three image file names (preview, large and small), each starting empty;
 * CatalogExtensions converts it to and from ImageInfo, changing the name format through
 * StringExtensions.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dorleria.Utilities.Catalogizer.Data.Catalog;

[SuppressMessage("Maintainability", "CA1515:Consider making public types internal",
    Justification = "There is no valid reason to make this type internal")]
public record CatalogImageInfo : VersioningObjectBase<CatalogImageInfo>
{
    public string PreviewName { get; set; }

    public string LargeName { get; set; }

    public string SmallName { get; set; }

    public CatalogImageInfo()
    {
        PreviewName = string.Empty;
        LargeName = string.Empty;
        SmallName = string.Empty;
    }
}
