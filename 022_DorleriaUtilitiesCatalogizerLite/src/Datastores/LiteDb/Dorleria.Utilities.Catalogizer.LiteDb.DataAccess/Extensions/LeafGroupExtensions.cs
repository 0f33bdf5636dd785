/*
 * Converts shared leaf group records into catalog leaf groups by copying their fields, including
 * the question list, one object per input item.
 */
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using System.Collections.Generic;
using System.Linq;
using SharedLeaf = RalveVex.SharedDTO.LeafGroup;

namespace Dorleria.Utilities.Catalogizer.LiteDb.DataAccess.Extensions
{
    public static class LeafGroupExtensions
    {
        /// <summary>
        /// Accepts only a List, not any sequence; the result keeps input order and length, and a
        /// null list throws from Select.
        /// </summary>
        public static List<CatalogLeafGroup> ToCatalogLeafGroupList(this List<SharedLeaf> leafGroups)
        {
            var catalogLeafGroups = leafGroups.Select(leafGroup =>
                new CatalogLeafGroup
                {
                    Id = leafGroup.Id,
                    Name = leafGroup.Name,
                    ChangingDate = leafGroup.ChangingDate,
                    Description = leafGroup.Description,
                    IsCommited = leafGroup.IsCommited,
                    ReplacedById = leafGroup.ReplacedById,
                    StableId = leafGroup.StableId,
                    QuestionList = leafGroup.QuestionList
                })
                .ToList();

            return catalogLeafGroups;
        }
    }
}
