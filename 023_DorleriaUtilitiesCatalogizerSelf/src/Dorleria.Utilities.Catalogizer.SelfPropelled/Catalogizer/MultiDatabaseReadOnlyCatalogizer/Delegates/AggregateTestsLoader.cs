using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dorleria.Utilities.Catalogizer.Data.Aggregate;

namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer.MultiDatabaseReadOnlyCatalogizer.Delegates;

/// <summary>
///     Загрузчик тестов.
/// </summary>
/// <param name="sectionStableId">Идентификатор раздела.</param>
/// <typeparam name="TAggregateTest">Тип агрегата теста.</typeparam>
public delegate Task<IReadOnlyList<TAggregateTest>> AggregateTestsLoader<TAggregateTest>(Guid sectionStableId)
    where TAggregateTest : IAggregateTest;
