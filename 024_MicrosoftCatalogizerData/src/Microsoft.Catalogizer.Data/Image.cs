/*
 * Carries raw image bytes under a Guid identifier.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ZLinq;

namespace Dorleria.Utilities.Catalogizer.Data
{
    public record Image
    {
        public Guid Id { get; set; }

        /// <summary>
        /// Nullable. Record equality compares this array by reference, not by its bytes.
        /// </summary>
        public byte[]? Data { get; set; }
    }
}
