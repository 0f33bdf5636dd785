/*
 * Versioned section with a name and an optional description.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ZLinq;

namespace Dorleria.Utilities.Catalogizer.Data
{
    public record Section : VersioningObjectBase<Section>
    {
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Declared nullable but defaults to empty, so it is null only when set explicitly.
        /// </summary>
        public string? Description { get; set; } = string.Empty;
    }
}
