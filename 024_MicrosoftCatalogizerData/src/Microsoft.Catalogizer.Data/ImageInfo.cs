/*
 * Versioned record holding three image name strings: preview, large and small. Identity, change
 * date and commit state come from VersioningObjectBase.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ZLinq;

namespace Dorleria.Utilities.Catalogizer.Data
{
    public record ImageInfo : VersioningObjectBase<ImageInfo>
    {
        public string PreviewName { get; set; } = string.Empty;

        public string LargeName { get; set; } = string.Empty;

        public string SmallName { get; set; } = string.Empty;
    }
}
