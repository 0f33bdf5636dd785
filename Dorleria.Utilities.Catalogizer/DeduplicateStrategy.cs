using Dorleria.Utilities.Catalogizer.Data.Aggregate;

namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer.MultiDatabaseReadOnlyCatalogizer.Delegates
{
    /// <summary>
    ///     Стратегия дедупликации общих разделов при загрузке списка разделов.
    /// </summary>
    public delegate IEnumerable<Task<AggregateSection<TAggregateTest>>> DeduplicateStrategy<TAggregateTest>(
        List<Guid> sectionStableIds,
        AggregateSectionLoader<TAggregateTest> aggregateSectionLoader,
        AggregateTestsLoader<TAggregateTest> aggregateTestsLoader)
        where TAggregateTest : IAggregateTest;
}
