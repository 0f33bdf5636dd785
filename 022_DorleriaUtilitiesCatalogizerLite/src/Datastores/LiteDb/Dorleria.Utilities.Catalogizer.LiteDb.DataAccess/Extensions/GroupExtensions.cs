/*
 * Copies shared group records field by field into catalog group objects, producing a list the
 * LiteDb data access layer can hand to catalog code.
 */
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using System.Collections.Generic;
using System.Linq;

namespace Dorleria.Utilities.Catalogizer.LiteDb.DataAccess.Extensions
{
    public static class GroupExtensions
    {
        public static List<CatalogGroup> ToCatalogGroupList(this IEnumerable<RalveVex.SharedDTO.Group> groups)
        {
            // ToList runs the projection immediately into a new list; empty input gives an empty
            // list, null input throws from Select.
            var catalogGroups = groups.Select(group =>
                new CatalogGroup
                {
                    Id = group.Id,
                    Name = group.Name,
                    Description = group.Description,
                    ChangingDate = group.ChangingDate,
                    ChildGroups = group.ChildGroups,
                    ChildLeafGroups = group.ChildLeafGroups,
                    IsCommited = group.IsCommited,
                    ReplacedById = group.ReplacedById,
                    StableId = group.StableId
                })
                .ToList();

            return catalogGroups;
        }
    }
}
