/*
 * Shared base for versioned records. It supplies an Id, a StableId, a change date, earlier
 * versions typed as the concrete record, and the commit and replacement state that decide
 * editability.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ZLinq;

namespace Dorleria.Utilities.Catalogizer.Data
{
    public abstract record VersioningObjectBase<TConcrete>
    {
        public Guid Id { get; set; }

        public Guid StableId { get; set; }

        public DateTime ChangingDate { get; set; }

        /// <summary>
        /// Defaults to an empty array, so it is not null unless assigned.
        /// </summary>
        public IReadOnlyList<TConcrete> PreviousVersionsList { get; set; } = Array.Empty<TConcrete>();

        public bool IsCommited { get; set; }

        public Guid? ReplacedById { get; set; }

        /// <summary>
        /// True only while uncommitted and not replaced. For example, IsCommited false with
        /// ReplacedById set yields false.
        /// </summary>
        public bool IsEditable => !IsCommited && !ReplacedById.HasValue;
    }
}
