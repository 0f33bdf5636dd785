/*
 * Builds read-only aggregates of sections together with their tests, which are tickets or themes,
 * and each test's questions. Every lookup first picks a repository by the section stable id. The
 * ticket and theme loaders read the section, then its leaf groups, then all the questions those
 * groups reference in one batch, and attach numbered copies of the questions. The section-level
 * methods pass one of these loaders as a delegate to a shared method that builds the section
 * header and calls the loader. The list variants let a deduplication function, chosen by mode,
 * produce one task per section, and then await them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dorleria.Utilities.Catalogizer.Data;
using Dorleria.Utilities.Catalogizer.Data.Aggregate;
using Dorleria.Utilities.Catalogizer.Data.Functions;
using Dorleria.Utilities.Catalogizer.Data.Extensions;
using Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer.MultiDatabaseReadOnlyCatalogizer.Delegates;
using Dorleria.Utilities.Catalogizer.SelfPropelled.Functions;
using Dorleria.Utilities.Catalogizer.SelfPropelled.Models;
using Question = Dorleria.Utilities.Catalogizer.Data.Question;
using Section = Dorleria.Utilities.Catalogizer.Data.Section;
using Theme = Dorleria.Utilities.Catalogizer.Data.Theme;
using ZLinq;

namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer.MultiDatabaseReadOnlyCatalogizer;

public abstract partial class SelfPropelledMultiDatabaseReadOnlyCatalogizerBase : ISelfPropelledMultiDatabaseReadOnlyCatalogizer
{
    /// <inheritdoc />
    public virtual async Task<IReadOnlyList<AggregateTicket>> GetAggregateTicketListBySectionStableIdAsync(Guid sectionStableId, String? search = null)
    {
        // The repository is resolved from the section stable id, so the section, ticket and
        // question lookups for one call all go through repositories chosen by the same id.
        var section = await m_groupRepository.GetRepositoryBySectionStableId(sectionStableId) // разделы
                                             .GetByStableIdAsync(sectionStableId) // по идентификатору
                                             .ConfigureAwait(false);

        // A missing section is an error, while a section with no tickets only yields an empty
        // list.
        if (section == null)
            throw new InvalidOperationException($"Не найден раздел: {sectionStableId}");

        // The section's child leaf groups are the stable ids of its tickets.
        var leafStableIdTickets = section.ChildLeafGroups;

        if (leafStableIdTickets == null)
            return [];

        var tickets = await m_leafGroupRepository.GetRepositoryBySectionStableId(sectionStableId) // билеты
                                                 .GetListByStableIdListAsync(leafStableIdTickets) // по идентификаторам
                                                 .ConfigureAwait(false);

        if (tickets == null)
            return [];

        // Question ids are merged across all tickets and made distinct so one query fetches them.
        // For example, tickets [a, b] and [b, c] give [a, b, c].
        var allQuestionStableIds = tickets
                                   .SelectMany(t => t.QuestionList ?? [])
                                   .Distinct()
                                   .ToList();

        // The search filter applies only to questions, so every ticket is still returned, and a
        // ticket whose questions all fail the search gets an empty Questions array.
        var questions = await m_questionRepository.GetRepositoryBySectionStableId(sectionStableId) // вопросы
                                                  .GetListByStableIdListAsync(allQuestionStableIds, search) // по идентификаторам
                                                  .ConfigureAwait(false);

        // ToDictionary throws if two converted questions share a StableId.
        var questionMap = questions.GetVersionedElementsList(it => it.ToQuestion()).ToDictionary(q => q.StableId);

        var result = new List<AggregateTicket>(tickets.Count);

        foreach (var ticket in tickets)
        {
            // Ids absent from the map, either filtered out by the search or not found, are dropped
            // before numbering. Ordinal therefore counts only the kept questions: ids [a, x, c]
            // with x absent give a = 1 and c = 2.
            var questionArray = ticket.QuestionList? 
                                      .AsValueEnumerable()
                                      .Where(questionMap.ContainsKey)
                                      .Select((id, index) =>
                                       {
                                           // The record copy keeps the per-ticket Ordinal off the
                                           // shared map entry, so a question in two tickets can
                                           // carry a different number in each.
                                           var q = questionMap[id] with {};

                                           q.Ordinal = index + 1;

                                           return q;
                                       })
                                      .ToArray() ?? [];
            
            result.Add(new AggregateTicket
                       {
                           Id = ticket.Id,
                           Description = ticket.Description,
                           ChangingDate = ticket.ChangingDate,
                           Name = ticket.Name,
                           StableId = ticket.StableId,
                           IsCommited = ticket.IsCommited,
                           ReplacedById = ticket.ReplacedById,
                           Questions = questionArray ?? []
                       });
        }

        return result;
    }

    /// <inheritdoc />
    public virtual async Task<IReadOnlyList<AggregateTheme>> GetAggregateThemeListBySectionStableIdAsync(Guid sectionStableId, String? search = null)
    {
        // The section repository is kept because it is used again to load the theme section.
        var sectionRepository = m_groupRepository.GetRepositoryBySectionStableId(sectionStableId);        // разделы
        var section = await sectionRepository.GetByStableIdAsync(sectionStableId).ConfigureAwait(false); // по идентификатору

        var themeRepository = m_leafGroupRepository.GetRepositoryBySectionStableId(sectionStableId); // темы

        if (section == null)
            throw new InvalidOperationException($"Не найден раздел: {sectionStableId}");

        // Themes are not direct children of the section: only the first of its child groups is
        // taken as the theme section, and the other child groups are ignored.
        var themeSectionStableStableId = section.ChildGroups?.FirstOrDefault() ?? throw new InvalidOperationException($"Не найдены темя для раздела: {sectionStableId}");

        // If the theme section is not found, the null propagates to the check below and the result
        // is empty.
        var themeSection = await sectionRepository.GetByStableIdAsync(themeSectionStableStableId).ConfigureAwait(false); // разделы тем по идентификатору
        var leafStableIdThemes = themeSection?.ChildLeafGroups;

        if (leafStableIdThemes == null || leafStableIdThemes.Count == 0)
            return [];

        // Unlike the ticket path, the search filters the themes themselves and then, further down,
        // their questions as well.
        var themes = await themeRepository.GetListByStableIdListAsync(leafStableIdThemes, search)
                                          .ConfigureAwait(false);

        var allQuestionStableIds = themes
                                   .SelectMany(t => t.QuestionList ?? [])
                                   .Distinct()
                                   .ToList();

        var questions = await m_questionRepository.GetRepositoryBySectionStableId(sectionStableId) // вопросы
                                                  .GetListByStableIdListAsync(allQuestionStableIds, search) // по идентификаторам
                                                  .ConfigureAwait(false);

        var questionMap = questions.GetVersionedElementsList(it => it.ToQuestion()).ToDictionary(q => q.StableId);

        var result = new List<AggregateTheme>(themes.Count);

        foreach (var theme in themes)
        {
            // Numbering follows the same rule as for tickets: skipped ids leave no gap in Ordinal.
            var questionArray = theme.QuestionList? 
                                     .AsValueEnumerable()
                                     .Where(questionMap.ContainsKey)
                                     .Select((id, index) =>
                                      {
                                          // The copy keeps theme-specific ordinals from changing
                                          // the shared question instance.
                                          var q = questionMap[id] with {};

                                          q.Ordinal = index + 1;

                                          return q;
                                      })
                                     .ToArray() ?? [];
            
            result.Add(new AggregateTheme
                       {
                           Id = theme.Id,
                           Description = theme.Description,
                           ChangingDate = theme.ChangingDate,
                           Name = theme.Name,
                           StableId = theme.StableId,
                           IsCommited = theme.IsCommited,
                           ReplacedById = theme.ReplacedById,
                           Questions = questionArray ?? []
                       });
        }

        return result;
    }

    /// <inheritdoc />
    public virtual Task<AggregateSection<AggregateTicket>> GetAggregateSectionWithAggregateTicketsAsync(Guid sectionStableId, String? search = null)
    {
        // The loader delegate receives only a stable id, so the lambda captures search and
        // forwards it.
        return GetAggregateSectionWithAggregateTestsInternalAsync(
            sectionStableId,
            stableId => GetAggregateTicketListBySectionStableIdAsync(stableId, search)
        );
    }

    /// <inheritdoc />
    public virtual Task<AggregateSection<AggregateTheme>> GetAggregateSectionWithAggregateThemesAsync(Guid sectionStableId, String? search = null)
    {
        return GetAggregateSectionWithAggregateTestsInternalAsync(
            sectionStableId,
            stableId => GetAggregateThemeListBySectionStableIdAsync(stableId, search)
        );
    }

    /// <inheritdoc />
    public virtual Task<IReadOnlyList<AggregateSection<AggregateTicket>>> GetAggregateSectionListWithAggregateTicketsAsync(
        List<Guid>               sectionStableIds,
        EDeduplicationMode       deduplicationMode,
        String?                  search = null
    )
    {
        // Each section in the list is loaded through the same ticket loader, and the deduplication
        // mode decides how their questions are handled.
        return GetAggregateSectionListInternalAsync(
            sectionStableIds,
            stableId => GetAggregateTicketListBySectionStableIdAsync(stableId, search),
            deduplicationMode
        );
    }

    /// <inheritdoc />
    public virtual Task<IReadOnlyList<AggregateSection<AggregateTheme>>> GetAggregateSectionListWithAggregateThemesAsync(
        List<Guid>         sectionStableIds,
        EDeduplicationMode deduplicationMode,
        String?            search = null
    )
    {
        return GetAggregateSectionListInternalAsync(
            sectionStableIds,
            stableId => GetAggregateThemeListBySectionStableIdAsync(stableId, search),
            deduplicationMode
        );
    }

    /// <summary>
    ///     Получить список секций с тестами типа <typeparamref name="TAggregateTest"/>.
    /// </summary>
    /// <param name="sectionStableIds">Идентификаторы разделов.</param>
    /// <param name="aggregateTestsLoader">Загрузчик тестов.</param>
    /// <param name="deduplicationMode">Режим дедупликации вопросов в тестах.</param>
    /// <typeparam name="TAggregateTest">Тип агрегата тестов.</typeparam>
    protected virtual async Task<IReadOnlyList<AggregateSection<TAggregateTest>>> GetAggregateSectionListInternalAsync<TAggregateTest>(
        List<Guid>                        sectionStableIds,
        AggregateTestsLoader<TAggregateTest> aggregateTestsLoader,
        EDeduplicationMode                deduplicationMode
    )
        where TAggregateTest : IAggregateTest
    {
        // The deduplication function receives the section ids, the per-section builder and the
        // loader, and returns the tasks. Task.WhenAll awaits them together and returns their
        // results in the order the tasks were given.
        var result = await Task.WhenAll(
            DeduplicationFunctions
               .GetDeduplicationFunc<TAggregateTest>(deduplicationMode)
               .Invoke(sectionStableIds, GetAggregateSectionWithAggregateTestsInternalAsync, aggregateTestsLoader)
        ).ConfigureAwait(false);

        return result;
    }

    /// <summary>
    ///     Получить раздел с тестами типа <typeparamref name="TAggregateTest"/>.
    /// </summary>
    /// <param name="sectionStableId">Идентификатор раздела.</param>
    /// <param name="aggregateTestsLoader">Загрузчик тестов.</param>
    /// <typeparam name="TAggregateTest">Тип агрегата тестов.</typeparam>
    protected virtual async Task<AggregateSection<TAggregateTest>> GetAggregateSectionWithAggregateTestsInternalAsync<TAggregateTest>(
        Guid                              sectionStableId,
        AggregateTestsLoader<TAggregateTest> aggregateTestsLoader
    )
        where TAggregateTest : IAggregateTest
    {
        Section section;

        {
            // The block limits dbSection's scope, so only the copied Section is visible after it.
            var dbSection = await m_groupRepository.GetRepositoryBySectionStableId(sectionStableId) // разделы
                                                   .GetByStableIdAsync(sectionStableId) // по идентификатору
                                                   .ConfigureAwait(false);

            // Here a missing section raises ArgumentException, and this happens before the loader
            // runs. The loaders raise InvalidOperationException instead.
            if (dbSection == null)
                throw new ArgumentException($"Не найден раздел {sectionStableId}");

            section = new Section
                      {
                          Id = dbSection.Id,
                          StableId = dbSection.StableId,
                          IsCommited = dbSection.IsCommited,
                          ReplacedById = dbSection.ReplacedById,
                          Description = dbSection.Description,
                          ChangingDate = dbSection.ChangingDate,
                          Name = dbSection.Name
                      };
        }

        // The loader gets the same section id. The ticket and theme loaders load this section
        // again on their own.
        var tests = await aggregateTestsLoader(sectionStableId).ConfigureAwait(false);

        // The header fields are copied from the section, and the loaded tests are attached as they
        // are.
        return new AggregateSection<TAggregateTest>
               {
                   Id = section.Id,
                   StableId = section.StableId,
                   IsCommited = section.IsCommited,
                   ReplacedById = section.ReplacedById,
                   Description = section.Description,
                   ChangingDate = section.ChangingDate,
                   Name = section.Name,
                   Tests = tests
               };
    }
}
