/*
 * Turns a flat list of versioned records into one converted object per StableId. Records are
 * grouped by StableId, chained newest-first by their ReplacedById links and then converted. The
 * newest version carries its older versions, and each of those carries the versions older than
 * itself.
 */
using ZLinq;

namespace Dorleria.Utilities.Catalogizer.Data.Functions;

public static class VersionObjectsFunctions
{
    public static IReadOnlyList<TData> GetVersionedElementsList<TCatalogData, TData>(
        this IEnumerable<TCatalogData> groupsList,
        Func<TCatalogData, TData> converter) where TCatalogData : VersioningObjectBase<TCatalogData>
        where TData : VersioningObjectBase<TData>
    {
        var result = new List<TData>();

        foreach (var groupWithSameGuid in groupsList.AsValueEnumerable()
                     .GroupBy(it => it.StableId))
        {
            var elementsOrder = new LinkedList<TCatalogData>();

            foreach (var catalogGroup in groupWithSameGuid)
            {
                // A record that nothing has replaced is the current version, so it goes to the
                // front.
                if (catalogGroup.ReplacedById == null)
                {
                    elementsOrder.AddFirst(catalogGroup);
                    continue;
                }

                // This finds a placed record that this one replaced, so this one is inserted
                // before it. If there is none, the record is appended and the pass below fixes its
                // place.
                var followingElement = elementsOrder.AsValueEnumerable()
                    .FirstOrDefault(it
                        => it.ReplacedById == catalogGroup.Id);

                if (followingElement == null)
                {
                    elementsOrder.AddLast(catalogGroup);
                    continue;
                }

                elementsOrder.AddBefore(elementsOrder.Find(followingElement)!, catalogGroup);
            }

            // This pass moves each record's immediate predecessor, the record it replaced, up to
            // sit right behind it.
            for (var node = elementsOrder.First; node != null; node = node.Next)
            {
                var olderNode = node.Next;
                while (olderNode != null && olderNode.Value.ReplacedById != node.Value.Id)
                {
                    olderNode = olderNode.Next;
                }

                if (olderNode != null && olderNode != node.Next)
                {
                    elementsOrder.Remove(olderNode);
                    elementsOrder.AddAfter(node, olderNode);
                }
            }

            // GroupBy yields only non-empty groups, so First is never null here.
            var lastVersion = converter(elementsOrder.First!.Value);
            lastVersion.PreviousVersionsList = elementsOrder.AsValueEnumerable()
                .Skip(1)
                .Select(converter)
                .ToArray();

            // With the versions [v3, v2, v1], v2 gets [v1] and v1 gets an empty list.
            for (int i = 0; i < lastVersion.PreviousVersionsList.Count; i++)
            {
                lastVersion.PreviousVersionsList[i].PreviousVersionsList = lastVersion.PreviousVersionsList.AsValueEnumerable().Skip(i + 1).ToArray();
            }

            result.Add(lastVersion);
        }

        return result;
    }
}
