/*
 * Defines two fixed sets of section GUIDs and a third set that is their union, built once in the
 * static constructor. The static field initializers run before the static constructor body, so
 * both source sets are already filled when the union is built.
 */
using System;
using System.Collections.Generic;

namespace Dorleria.Utilities.Catalogizer.SelfPropelled
{
    public static class KnownConstants
    {
        public static readonly HashSet<Guid> PddSectionStableIds = new HashSet<Guid>
        {
            Guid.Parse("4b2e6d1f-5c9a-7a3d-8f4c-2d9e5b37a1c8"),
            Guid.Parse("3f2d5a76-9b4e-4c9d-a63d-5b5d312eae8f"),
            Guid.Parse("c1d4e7a9-5b2f-6c3a-8d1e-4f9b27d5a8c3"),
            Guid.Parse("5c4e1f89-2d6b-4a8c-b9e3-1f27a9d5c4b2"),
            Guid.Parse("a6d5c3e9-7b4f-4e2a-9c1d-5b8f27d3a9e2")
        };

        public static readonly HashSet<Guid> TractorSectionStableIds = new HashSet<Guid>
        {
            Guid.Parse("8a7b2f4c-6d9e-4e3a-b2c5-9d12f37b8a56"),
            Guid.Parse("d9e3f71a-5b2c-4a6d-8c9e-3f12b75d8a47"),
            Guid.Parse("8f3a5d1c-9b2e-6d4a-7c5b-2f9e37d1a4c8"),
            Guid.Parse("1f3a5d9b-6e4c-4b2d-8a7e-5c9f12d37a8b"),
            Guid.Parse("7e4c3a5d-9b2f-6d1a-8c5b-2f9e37d4a1c8")
        };

        /// <summary>
        /// Built once. Later changes to the two source sets do not show up here, because readonly
        /// fixes only the reference and not the contents. A GUID present in both sources is stored
        /// once.
        /// </summary>
        public static readonly HashSet<Guid> SharedSectionStableIds;

        static KnownConstants()
        {
            // A fresh set is filled instead of reusing either source, so neither source set is
            // changed.
            HashSet<Guid> set = new HashSet<Guid>();
            foreach (Guid id in PddSectionStableIds)
                set.Add(id);
            foreach (Guid id in TractorSectionStableIds)
                set.Add(id);
            SharedSectionStableIds = set;
        }
    }
}
