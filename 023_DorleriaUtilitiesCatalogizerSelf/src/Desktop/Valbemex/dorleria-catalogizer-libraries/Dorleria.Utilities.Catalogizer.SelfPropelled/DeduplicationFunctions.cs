/*
 * Chooses how a list of section stable ids becomes section-load tasks. Sections are grouped by a
 * key: ids in the known pdd set share one key, ids in the tractor set share another, and any other
 * id is its own key. None loads each section with its own tests, Silent loads every listed section
 * but shares one test load per group, and Strict loads only the first section of each group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Dorleria.Utilities.Catalogizer.Data.Aggregate;
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using Dorleria.Utilities.Catalogizer.SelfPropelled.Models;
using Delegates = Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer.MultiDatabaseReadOnlyCatalogizer.Delegates;

using ZLinq;

namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Functions
{
	public static class DeduplicationFunctions
	{
		private const string PddSectionKey = "shared:pdd";
		private const string TractorSectionKey = "shared:tractor";

		private static IEnumerable<Task<AggregateSection<TAggregateTest>>> NonDeduplicate<TAggregateTest>(
			List<Guid> sectionStableIds,
			Delegates.AggregateSectionLoader<TAggregateTest> aggregateSectionLoader,
			Delegates.AggregateTestsLoader<TAggregateTest> aggregateTestsLoader)
			where TAggregateTest : IAggregateTest
		{
			// Deferred: loaders run only when the result is enumerated, and again on each
			// enumeration.
			return sectionStableIds.Select(id => aggregateSectionLoader(id, aggregateTestsLoader));
		}

		private static IEnumerable<Task<AggregateSection<TAggregateTest>>> SilentDeduplicate<TAggregateTest>(
			List<Guid> sectionStableIds,
			Delegates.AggregateSectionLoader<TAggregateTest> aggregateSectionLoader,
			Delegates.AggregateTestsLoader<TAggregateTest> aggregateTestsLoader)
			where TAggregateTest : IAggregateTest
		{
			var sectionGroups = sectionStableIds.GetSectionGroups();
			var sharedTasks = new Dictionary<Guid, Lazy<Task<IReadOnlyList<TAggregateTest>>>>();

			foreach (var group in sectionGroups)
			{
				var firstId = group.First();
				// Lazy makes the group's tests load at most once, with the group's first id,
				// however many section loaders ask. With ids [P1, X, P2] where P1 and P2 are in
				// the pdd set, P2's section receives the tests loaded for P1.
				var sharedTask = new Lazy<Task<IReadOnlyList<TAggregateTest>>>(() => aggregateTestsLoader(firstId));

				foreach (var id in group)
				{
					sharedTasks[id] = sharedTask;
				}
			}

			return sectionStableIds
				.Select(id => aggregateSectionLoader(id, _ => sharedTasks[id].Value));
		}

		private static IEnumerable<Task<AggregateSection<TAggregateTest>>> StrictDeduplicate<TAggregateTest>(
			List<Guid> sectionStableIds,
			Delegates.AggregateSectionLoader<TAggregateTest> aggregateSectionLoader,
			Delegates.AggregateTestsLoader<TAggregateTest> aggregateTestsLoader)
			where TAggregateTest : IAggregateTest
		{
			return sectionStableIds
				.GetSectionGroups()
				.Select(group => aggregateSectionLoader(group.AsValueEnumerable().First(), aggregateTestsLoader));
		}

		private static List<IGrouping<string, Guid>> GetSectionGroups(this List<Guid> sectionStableIds)
		{
			return sectionStableIds
				.AsValueEnumerable()
				.GroupBy(GetDeduplicateKey)
				.ToList();
		}

		/// <summary>
		/// A Guid string holds only hex digits and hyphens, so it cannot collide with the
		/// colon-bearing shared keys.
		/// </summary>
		private static string GetDeduplicateKey(Guid sectionStableId)
		{
			return KnownConstants.PddSectionStableIds.Contains(sectionStableId)
				? PddSectionKey
				: KnownConstants.TractorSectionStableIds.Contains(sectionStableId)
					? TractorSectionKey
					: sectionStableId.ToString();
		}

		public static Delegates.DeduplicateStrategy<TAggregateTest> GetDeduplicationFunc<TAggregateTest>(EDeduplicationMode mode) where TAggregateTest : IAggregateTest
		{
			switch (mode)
			{
				case EDeduplicationMode.None:
					return NonDeduplicate;

				case EDeduplicationMode.Silent:
					return SilentDeduplicate;

				case EDeduplicationMode.Strict:
					return StrictDeduplicate;

				default:
					throw new ArgumentOutOfRangeException(nameof(mode), mode, "Unknown deduplication mode.");
			}
		}
	}
}
