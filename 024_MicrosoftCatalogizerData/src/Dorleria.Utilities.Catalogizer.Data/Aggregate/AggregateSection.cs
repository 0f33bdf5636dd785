/*
 * Extends Section with a read-only list of tests whose type is any IAggregateTest chosen by the
 * caller; the list has no initializer, so it stays null until assigned.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dorleria.Utilities.Catalogizer.Data.Aggregate;

[SuppressMessage(
    "NumbersLibraryAnalyzersMisst",
    "NLIB001:Aggregate classes must have Section in the name",
    Justification = "Currently only sections, separated from all classes " +
    "pieces are considered aggregate classes")]
public record AggregateSection<TAggregateTest> : Section
    where TAggregateTest : IAggregateTest
{
    public IReadOnlyList<TAggregateTest> Tests { get; set; }
}
