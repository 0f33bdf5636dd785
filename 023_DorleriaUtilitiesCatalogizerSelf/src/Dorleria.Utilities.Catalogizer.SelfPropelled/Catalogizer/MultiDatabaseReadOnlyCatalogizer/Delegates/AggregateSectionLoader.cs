using System;
using System.Threading.Tasks;
using Dorleria.Utilities.Catalogizer.Data.Aggregate;

namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer.MultiDatabaseReadOnlyCatalogizer.Delegates;

/// <summary>
///     Загрузчик секций с тестами.
/// </summary>
/// <param name="sectionStableId">Идентификатор раздела.</param>
/// <param name="aggregateTestsLoader">Загрузчик тестов.</param>
/// <typeparam name="TAggregateTest">Тип агрегата теста.</typeparam>
public delegate Task<AggregateSection<TAggregateTest>> AggregateSectionLoader<TAggregateTest>(
    Guid                                                 sectionStableId,
    AggregateTestsLoader<TAggregateTest> aggregateTestsLoader
)
    where TAggregateTest : IAggregateTest;
