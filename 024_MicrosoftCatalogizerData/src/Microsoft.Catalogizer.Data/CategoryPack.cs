/*
 * Pairs a Guid identifier with a display name. As a record, two instances with equal values
 * compare equal.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ZLinq;

namespace Dorleria.Utilities.Catalogizer.Data
{
    public record CategoryPack
    {
        public Guid Id { get; set; }

        public string Name { get; set; } = string.Empty;
    }
}
