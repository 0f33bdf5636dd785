/*
 * Checks that GetVersionedElementsList, given groups in shuffled order and ToTheme as the
 * converter, returns one theme per StableId whose newest version holds its older ones nested
 * behind it.
 */
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using Dorleria.Utilities.Catalogizer.Data.Extensions;
using Dorleria.Utilities.Catalogizer.Data.Functions;
using Xunit;

namespace NetExam.Tests.Catalogizer;

public class VersionObjectsFunctionsTests
{
    [Fact]
    public void NewestVersionOfEachStableIdComesFirstWithOlderOnesBehindIt()
    {
        var stable = Guid.NewGuid();
        var v1 = new CatalogLeafGroup { Id = Guid.NewGuid(), StableId = stable, Name = "v1" };
        var v2 = new CatalogLeafGroup { Id = Guid.NewGuid(), StableId = stable, Name = "v2" };
        var v3 = new CatalogLeafGroup { Id = Guid.NewGuid(), StableId = stable, Name = "v3" };
        // The ReplacedById links form the chain v1 → v2 → v3, so v3, which nothing replaces, is
        // the newest.
        v1.ReplacedById = v2.Id;
        v2.ReplacedById = v3.Id;
        var other = new CatalogLeafGroup { Id = Guid.NewGuid(), StableId = Guid.NewGuid(), Name = "other" };

        // The input order is mixed so the result cannot depend on list position.
        var list = VersionObjectsFunctions.GetVersionedElementsList(new[] { v1, other, v3, v2 }, (CatalogLeafGroup g) => g.ToTheme());

        Assert.Equal(2, list.Count);
        var theme = list.Single(t => t.StableId == stable);
        Assert.Equal("v3", theme.Name);
        Assert.Equal(new[] { "v2", "v1" }, theme.PreviousVersionsList.Select(t => t.Name));
        // Each older version keeps its own predecessors, so v2's list holds only v1.
        Assert.Equal(new[] { "v1" }, theme.PreviousVersionsList[0].PreviousVersionsList.Select(t => t.Name));
        Assert.Equal("other", list.Single(t => t.StableId != stable).Name);
    }
}
