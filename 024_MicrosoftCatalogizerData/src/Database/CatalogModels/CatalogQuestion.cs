/*
 * Versioned catalog question record holding text, a comment, the answer strings and an optional
 * link to image info by id and by stable id; the strings and answers start empty.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dorleria.Utilities.Catalogizer.Data.Catalog;

[SuppressMessage("Maintainability", "CA1515:Consider making public types internal",
    Justification = "There is no valid reason to make this type internal")]
public record CatalogQuestion : VersioningObjectBase<CatalogQuestion>
{
    public string Comment { get; set; }

    public string Text { get; set; }

    public string[] Answers { get; set; }

    /// <summary>
    /// One-based position of the correct entry in Answers; the CatalogExtensions conversions
    /// subtract or add one to match zero-based answer ordinals.
    /// </summary>
    public int CorrectAnswer { get; set; }

    public Guid? ImageInfoId { get; set; }

    public Guid? ImageInfoStableId { get; set; }

    public CatalogQuestion()
    {
        Comment = string.Empty;
        Text = string.Empty;
        Answers = [];
    }
}
