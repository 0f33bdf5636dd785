/*
 * Serves read-only catalog lookups of images, questions, tickets, themes and sections, with each
 * query resolving a per-section repository from a section stable id before reading. By-section
 * methods go straight to that section's repositories. By-category-pack methods first load the pack
 * group, treat its ChildGroups as section stable ids and walk them in order: single-item lookups
 * return the first hit, and list lookups gather results from every section. Most list results pass
 * through GetVersionedElementsList with a mapper and are then reordered by each item's position in
 * the parent's child id list. A missing section or pack group throws InvalidOperationException,
 * while empty child lists yield null or an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dorleria.Utilities.Catalogizer.SelfPropelled.Repository;
using Dorleria.Utilities.Catalogizer.Data;
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using Dorleria.Utilities.Catalogizer.Data.Functions;
using Section = Dorleria.Utilities.Catalogizer.Data.Section;
using Dorleria.Utilities.Catalogizer.Data.Extensions;
using Question = Dorleria.Utilities.Catalogizer.Data.Question;
using ZLinq;

namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer.MultiDatabaseReadOnlyCatalogizer;

/// <inheritdoc />
public abstract partial class SelfPropelledMultiDatabaseReadOnlyCatalogizerBase : ISelfPropelledMultiDatabaseReadOnlyCatalogizer
{
    /// <inheritdoc/>
    public virtual async Task<ImageInfo?> GetImageInfoBySectionIdAsync(
        Guid sectionId,
        Guid id
    )
    {
        // The throw only fires when no repository is resolved for the section; a record missing
        // from that repository makes the null-conditional map return null instead.
        return (await (m_imageInfoRepository.GetRepositoryBySectionStableId(sectionId) ?? throw new InvalidOperationException($"Не найден раздел: {sectionId}"))
                                    .GetByIdAsync(id)
                                    .ConfigureAwait(false))?.ToImageInfo();
    }

    /// <inheritdoc/>
    public virtual async Task<List<ImageInfo>?> GetImageInfoListBySectionIdAsync(
        Guid       sectionId,
        List<Guid> ids
    )
    {
        // A null list from GetListByIdAsync makes the whole result null; otherwise records are
        // mapped one by one in repository order, without the versioning or reordering used by the
        // other list methods.
        return (await (m_imageInfoRepository.GetRepositoryBySectionStableId(sectionId) ?? throw new InvalidOperationException($"Не найден раздел: {sectionId}"))
                                    .GetListByIdAsync(ids)
                                    .ConfigureAwait(false))?.Select((imageInfo) => imageInfo.ToImageInfo()).ToList();
    }

    /// <inheritdoc/>
    public virtual async Task<IReadOnlyList<ImageInfo>> GetImagesInfoListBySectionIdAsync(
        Guid    sectionId,
        String? search = null
    )
    {
        // All four repositories are resolved for the same section, so the section's leaf groups,
        // questions and images are read from one section's storage; none of these four results is
        // null-checked.
        var imageInfoRepository = m_imageInfoRepository.GetRepositoryBySectionStableId(sectionId);
        var sectionRepository   = m_groupRepository.GetRepositoryBySectionStableId(sectionId);
        var ticketRepository    = m_leafGroupRepository.GetRepositoryBySectionStableId(sectionId);
        var questionRepository  = m_questionRepository.GetRepositoryBySectionStableId(sectionId);

        // The section group itself must exist, unlike the leaf groups and questions below, whose
        // absence only shortens the result.
        var section = await sectionRepository.GetByStableIdAsync(sectionId)
                                             .ConfigureAwait(false) ?? throw new InvalidOperationException($"Не найден раздел: {sectionId}");

        // With no leaf groups there are no questions and so no images, so the call returns early
        // without further queries.
        if (section.ChildLeafGroups == null || section.ChildLeafGroups.Count == 0)
            return [];

        // The search string filters only the leaf groups; the question and image lookups below
        // pass null, so they are not filtered again.
        var leafGroups = await ticketRepository.GetListByStableIdListAsync(section.ChildLeafGroups, search)
                                               .ConfigureAwait(false);

        // A null QuestionList counts as empty; ToList does not remove duplicates, so a question
        // listed in two leaf groups appears twice.
        var questionStableIds = leafGroups
                               .SelectMany(leafGroup => leafGroup.QuestionList ?? [])
                               .ToList();

        // Questions without an image reference are dropped here, so the image lookup receives only
        // real ids.
        var questions = (await questionRepository.GetListByStableIdListAsync(questionStableIds.ToList(), null)
                                                 .ConfigureAwait(false))
                       .Where(question => question.ImageInfoStableId.HasValue)
                       .ToList();

        // Image ids go to the repository in question order, and an image shared by several
        // questions is requested once per question.
        var imageInfoList = await imageInfoRepository.GetListByStableIdListAsync(
                                                                              questions
                                                                                 .Where(question => question.ImageInfoStableId.HasValue)
                                                                                 .Select(question => question.ImageInfoStableId!.Value)
                                                                                 .ToList(),
                                                                              null
                                                                          )
                                                     .ConfigureAwait(false);

        // Results are mapped through the versioning helper and then ordered newest first by
        // ChangingDate; with changing dates T1 < T2 the T2 image comes first.
        return imageInfoList.GetVersionedElementsList(imageInfo => imageInfo.ToImageInfo()).OrderByDescending(imageInfo => imageInfo.ChangingDate).ToArray();
    }

    /// <inheritdoc/>
    public virtual async Task<ImageInfo?> GetImageInfoByCategoryPackAsync(
        Guid categoryPackId,
        Guid id
    )
    {
        // The group repository is chosen by the pack id, and the pack group must exist; its
        // ChildGroups are the section stable ids searched below.
        var pack = await m_groupRepository.GetRepositoryByCategoryPackStableId(categoryPackId)
                                          .GetByStableIdAsync(categoryPackId)
                                          .ConfigureAwait(false) ?? throw new InvalidOperationException($"Не найден пакет категорий: {categoryPackId}");

        // An empty pack yields null, the same as an image found in no section.
        if (pack.ChildGroups == null || pack.ChildGroups.Count == 0)
            return null;

        // Sections are probed in ChildGroups order and the first match wins: with ChildGroups [A,
        // B, C] and the id present in B and C, B's record is returned and C is never queried.
        foreach (var sectionStableId in pack.ChildGroups)
        {
            var imageInfo = await m_imageInfoRepository.GetRepositoryBySectionStableId(sectionStableId)
                                                       .GetByIdAsync(id)
                                                       .ConfigureAwait(false);

            if (imageInfo != null)
                return imageInfo.ToImageInfo();
        }

        // Reached only when every section's repository returned null for the id.
        return null;
    }

    /// <inheritdoc/>
    public virtual async Task<IReadOnlyList<ImageInfo>> GetImagesInfoListByCategoryPackAsync(
        Guid    categoryPackId,
        String? search = null
    )
    {
        // The pack must exist; each child section then contributes its whole image list, filtered
        // by search.
        var pack = await m_groupRepository.GetRepositoryByCategoryPackStableId(categoryPackId)
                                          .GetByStableIdAsync(categoryPackId)
                                          .ConfigureAwait(false) ?? throw new InvalidOperationException($"Не найден пакет категорий: {categoryPackId}");

        if (pack.ChildGroups == null || pack.ChildGroups.Count == 0)
            return [];

        // Records from all sections are collected first so that versioning and sorting run once
        // over the combined set.
        var imageInfoList = new List<CatalogImageInfo>();

        foreach (var sectionStableId in pack.ChildGroups)
        {
            // GetListAsync is called per section and takes no id list, so every image of each
            // section that matches search is included.
            var catalogImageInfo = await m_imageInfoRepository.GetRepositoryBySectionStableId(sectionStableId)
                                                              .GetListAsync(search)
                                                              .ConfigureAwait(false);

            imageInfoList.AddRange(catalogImageInfo!);
        }

        // Concatenation order is discarded here: the final order is by ChangingDate, newest first,
        // across all sections.
        return imageInfoList.GetVersionedElementsList(it => it.ToImageInfo())
                            .OrderByDescending(it => it.ChangingDate)
                            .ToArray();
    }


    /// <inheritdoc/>
    public virtual async Task<Question?> GetQuestionByCategoryPackIdAsync(
        Guid categoryPackId,
        Guid questionId
    )
    {
        // Same first-hit walk as the pack image lookup, but against each section's question
        // repository.
        var pack = await m_groupRepository.GetRepositoryByCategoryPackStableId(categoryPackId)
                                          .GetByStableIdAsync(categoryPackId)
                                          .ConfigureAwait(false) ?? throw new InvalidOperationException($"Не найден пакет категорий: {categoryPackId}");

        // An empty pack returns null rather than throwing.
        if (pack.ChildGroups == null || pack.ChildGroups.Count == 0)
            return null;

        foreach (var sectionStableId in pack.ChildGroups)
        {
            // A section that lacks the question returns null and the loop moves on to the next
            // section.
            var question = await m_questionRepository.GetRepositoryBySectionStableId(sectionStableId)
                                                     .GetByIdAsync(questionId)
                                                     .ConfigureAwait(false);

            if (question != null)
                return question.ToQuestion();
        }

        // No section in the pack holds the question.
        return null;
    }

    /// <inheritdoc/>
    public virtual async Task<Question?> GetQuestionBySectionIdAsync(
        Guid sectionId,
        Guid questionId
    )
    {
        // The throw covers only an unresolved repository; a question missing from the section
        // yields null.
        return (await (m_questionRepository.GetRepositoryBySectionStableId(sectionId) ?? throw new InvalidOperationException($"Не найден раздел: {sectionId}"))
                                   .GetByIdAsync(questionId)
                                   .ConfigureAwait(false))?.ToQuestion();
    }

    /// <inheritdoc/>
    public virtual async Task<IReadOnlyList<Question>> GetQuestionListFromTicketBySectionIdAsync(
        Guid    sectionId,
        Guid    ticketId,
        String? search = null
    )
    {
        // The ticket is read from the section's leaf group repository; a missing ticket gives an
        // empty list, not an exception.
        var ticket = await m_leafGroupRepository.GetRepositoryBySectionStableId(sectionId)
                                               .GetByIdAsync(ticketId)
                                               .ConfigureAwait(false);

        // A ticket without questions also gives an empty list, so the question repository is
        // queried only when there are ids to fetch.
        if (ticket?.QuestionList == null || ticket.QuestionList.Count == 0)
            return [];

        // Questions are ordered by their position in the ticket's QuestionList; an id absent from
        // that list gets -1 from IndexOf and would sort first.
        return (await m_questionRepository.GetRepositoryBySectionStableId(sectionId)
                                          .GetListByStableIdListAsync(ticket.QuestionList, search)
                                          .ConfigureAwait(false))
              .GetVersionedElementsList(it => it.ToQuestion())
              .OrderBy(it => ticket.QuestionList.IndexOf(it.StableId))
              .Select((it, index) => {
                           {
                               // Ordinal is set on a copy made by the with expression, so the
                               // instance coming out of the versioning helper is left unchanged.
                               var q = it with {};

                               // Ordinals are 1-based and count the filtered list: if search
                               // removes the ticket's second question, the third one gets Ordinal
                               // 2.
                               q.Ordinal = index + 1;
                               
                               return q;
                           }
                       })
              .ToArray();
    }

    /// <inheritdoc/>
    public virtual async Task<IReadOnlyList<Question>> GetQuestionListFromTicketByCategoryPackIdAsync(
        Guid    categoryPackId,
        Guid    ticketId,
        String? search = null
    )
    {
        // The pack must exist; its sections are searched in order for the ticket.
        var pack = await m_groupRepository.GetRepositoryByCategoryPackStableId(categoryPackId)
                                          .GetByStableIdAsync(categoryPackId)
                                          .ConfigureAwait(false) ?? throw new InvalidOperationException($"Не найден пакет категорий: {categoryPackId}");;

        if (pack.ChildGroups == null || pack.ChildGroups.Count == 0)
            return [];

        foreach (var sectionStableId in pack.ChildGroups)
        {
            var ticket = await m_leafGroupRepository.GetRepositoryBySectionStableId(sectionStableId)
                                                    .GetByIdAsync(ticketId)
                                                    .ConfigureAwait(false);

            // A section without the ticket, or whose ticket has no questions, is skipped, so a
            // later section with a non-empty ticket of the same id is still used.
            if (ticket?.QuestionList == null || ticket.QuestionList.Count == 0)
                continue;

            // Only the first section with a usable ticket is queried for questions; unlike the
            // by-section variant, no Ordinal is assigned here, and the int.MaxValue fallback would
            // place unknown positions last.
            return (await m_questionRepository.GetRepositoryBySectionStableId(sectionStableId)
                                              .GetListByStableIdListAsync(ticket.QuestionList, search)
                                              .ConfigureAwait(false))
                  .GetVersionedElementsList(it => it.ToQuestion())
                  .OrderBy(it => ticket.QuestionList?.IndexOf(it.StableId) ?? int.MaxValue)
                  .ToArray();
        }

        // No section in the pack had this ticket with questions.
        return [];
    }

    /// <inheritdoc/>
    public virtual async Task<IReadOnlyList<Question>> GetQuestionListFromThemeBySectionIdAsync(
        Guid    sectionId,
        Guid    themeId,
        String? search = null
    )
    {
        // Themes are read from the same leaf group repository as tickets, keyed by the theme id.
        var theme = await m_leafGroupRepository.GetRepositoryBySectionStableId(sectionId)
                                              .GetByIdAsync(themeId)
                                              .ConfigureAwait(false);

        // A missing theme or one without questions returns an empty list without querying
        // questions.
        if (theme?.QuestionList == null || theme.QuestionList.Count == 0)
            return [];

        // Questions follow the order of the theme's QuestionList, filtered by search.
        return (await m_questionRepository.GetRepositoryBySectionStableId(sectionId)
                                          .GetListByStableIdListAsync(theme.QuestionList, search)
                                          .ConfigureAwait(false))
              .GetVersionedElementsList(it => it.ToQuestion())
              .OrderBy(it => theme.QuestionList.IndexOf(it.StableId))
              .Select((it, index) => {
                           {
                               // The copy keeps the Ordinal assignment off the instance returned
                               // by the versioning helper.
                               var q = it with {};

                               // Ordinal counts positions after search filtering, starting at 1.
                               q.Ordinal = index + 1;
                               
                               return q;
                           }
                       })
              .ToArray();
    }

    /// <inheritdoc/>
    public virtual async Task<IReadOnlyList<Question>> GetQuestionListFromThemeByCategoryPackIdAsync(
        Guid    categoryPackId,
        Guid    themeId,
        String? search = null
    )
    {
        // The pack must exist; its child sections are searched in ChildGroups order.
        var pack = await m_groupRepository.GetRepositoryByCategoryPackStableId(categoryPackId)
                                          .GetByStableIdAsync(categoryPackId)
                                          .ConfigureAwait(false) ?? throw new InvalidOperationException($"Не найден пакет категорий: {categoryPackId}");

        if (pack.ChildGroups == null || pack.ChildGroups.Count == 0)
            return [];

        foreach (var sectionStableId in pack.ChildGroups)
        {
            // A section lacking the theme returns null here, which the check below skips.
            var theme = await m_leafGroupRepository.GetRepositoryBySectionStableId(sectionStableId)
                                                   .GetByIdAsync(themeId)
                                                   .ConfigureAwait(false);
            // Sections whose theme is missing or empty are passed over so that the search
            // continues to the next one.
            if (theme?.QuestionList == null || theme.QuestionList.Count == 0)
                continue;

            // The first section with a non-empty theme supplies the questions, ordered by the
            // theme's list, without Ordinal numbering.
            return (await m_questionRepository.GetRepositoryBySectionStableId(sectionStableId)
                                              .GetListByStableIdListAsync(theme.QuestionList, search)
                                              .ConfigureAwait(false))
                  .GetVersionedElementsList(it => it.ToQuestion())
                  .OrderBy(it => theme.QuestionList?.IndexOf(it.StableId) ?? int.MaxValue)
                  .ToArray();
        }

        // No section in the pack holds the theme with questions.
        return [];
    }

    /// <inheritdoc/>
    public bool IsSharedSection(Guid sectionStableId)
    {
        // A pure membership test against a fixed id set, with no repository access; unlike most
        // members it is not virtual.
        return KnownConstants.SharedSectionStableIds.Contains(sectionStableId);
    }

    /// <inheritdoc/>
    public virtual async Task<Section> GetSectionByStableIdAsync(Guid sectionId)
    {
        // The group must exist; otherwise the error names the requested section id.
        return (await m_groupRepository.GetRepositoryBySectionStableId(sectionId)
                                      .GetByStableIdAsync(sectionId)
                                      .ConfigureAwait(false) ?? throw new InvalidOperationException($"Не найден раздел: {sectionId}")).ToSection();
    }

    /// <inheritdoc/>
    public virtual async Task<IReadOnlyList<Section>> GetSectionListByCategoryPackStableIdAsync(
        Guid    categoryPackId,
        String? search = null
    )
    {
        // The pack must exist; its ChildGroups become the section ids loaded below.
        var pack = await m_groupRepository.GetRepositoryByCategoryPackStableId(categoryPackId)
                                          .GetByStableIdAsync(categoryPackId)
                                          .ConfigureAwait(false) ?? throw new InvalidOperationException($"Не найден пак категорий: {categoryPackId}");

        var sectionIds = pack.ChildGroups;

        // An empty or null child list gives an empty array.
        if (sectionIds == null || sectionIds.Count == 0)
            return [];

        // Capacity is set to the child count, since every child must load or the call throws.
        var sections = new List<CatalogGroup>(sectionIds.Count);

        foreach (var sectionId in sectionIds)
        {
            // A single missing child section aborts the whole call with an exception, unlike the
            // ticket and theme list methods, which skip such sections.
            var section = await m_groupRepository.GetRepositoryBySectionStableId(sectionId)
                                                 .GetByStableIdAsync(sectionId)
                                                 .ConfigureAwait(false) ?? throw new InvalidOperationException($"Не найден раздел: {sectionId}");

            sections.Add(section);
        }

        // Sections are returned in the order their ids appear in the pack's ChildGroups.
        return sections.GetVersionedElementsList(it => it.ToSection())
                       .OrderBy(it => sectionIds.IndexOf(it.StableId))
                       .ToArray();
    }

    /// <inheritdoc/>
    public async Task<Section[]> GetSectionsListAsync(IReadOnlyList<Guid> stableIds)
    {
        // The repository is chosen from the first id alone, and all ids are fetched from it;
        // First() on an empty list throws, and results keep repository order without versioning.
        return (await m_groupRepository.GetRepositoryBySectionStableId(stableIds.AsValueEnumerable().First())
                                     .GetListByStableIdListAsync(stableIds)
                                     .ConfigureAwait(false)).Select(section => section.ToSection()).ToArray();
    }

    /// <inheritdoc/>
    public virtual async Task<Ticket?> GetTicketByCategoryPackAsync(
        Guid categoryPackId,
        Guid ticketId
    )
    {
        // Same first-hit pattern as the other pack lookups, applied to tickets.
        var pack = await m_groupRepository.GetRepositoryByCategoryPackStableId(categoryPackId)
                                          .GetByStableIdAsync(categoryPackId)
                                          .ConfigureAwait(false) ?? throw new InvalidOperationException($"Не найден пакет категорий: {categoryPackId}");

        // An empty pack returns null.
        if (pack.ChildGroups == null || pack.ChildGroups.Count == 0)
            return null;

        foreach (var sectionStableId in pack.ChildGroups)
        {
            // Each section's leaf group repository is asked for the ticket in turn; the first
            // non-null result is mapped and returned.
            var ticket = await m_leafGroupRepository.GetRepositoryBySectionStableId(sectionStableId)
                                               .GetByIdAsync(ticketId)
                                               .ConfigureAwait(false);

            if (ticket != null)
                return ticket.ToTicket();
        }

        // The ticket was found in no section.
        return null;
    }

    /// <inheritdoc/>
    public virtual async Task<Ticket?> GetTicketBySectionAsync(
        Guid sectionId,
        Guid ticketId
    )
    {
        // The throw covers only an unresolved repository; a missing ticket yields null.
        return (await (m_leafGroupRepository.GetRepositoryBySectionStableId(sectionId) ?? throw new InvalidOperationException($"Не найден раздел: {sectionId}"))
                                   .GetByIdAsync(ticketId)
                                   .ConfigureAwait(false))?.ToTicket();
    }

    /// <inheritdoc/>
    public virtual async Task<IReadOnlyList<Ticket>> GetTicketListByCategoryPackAsync(
        Guid categoryPackId,
        String? search = null
    )
    {
        // The pack must exist; tickets from all its sections are merged into one ordered list.
        var pack = await m_groupRepository.GetRepositoryByCategoryPackStableId(categoryPackId)
                                          .GetByStableIdAsync(categoryPackId)
                                          .ConfigureAwait(false) ?? throw new InvalidOperationException($"Не найден пакет категорий: {categoryPackId}");

        if (pack.ChildGroups == null || pack.ChildGroups.Count == 0)
            return [];

        // Each ticket carries its section's position and its own position within that section, so
        // the final sort can restore the pack and section order.
        var result = new List<(Int32 sectionIndex, Int32 localIndex, Ticket ticket)>();

        // Maps each section id to its index in ChildGroups, for the sort key used at the end.
        var sectionIndexMap = pack.ChildGroups
                                  .AsValueEnumerable()
                                  .Select((id, index) => new { id, index })
                                  .ToDictionary(
                                      x => x.id,
                                      x => x.index
                                  );

        foreach (var sectionStableId in pack.ChildGroups)
        {
            // A missing section, or one without leaf groups, is skipped rather than treated as an
            // error.
            var section = await m_groupRepository.GetRepositoryBySectionStableId(sectionStableId) // секции
                                                 .GetByStableIdAsync(sectionStableId) // по стабильному идентификатору
                                                 .ConfigureAwait(false);

            if (section?.ChildLeafGroups == null || section.ChildLeafGroups.Count == 0)
                continue;

            // Tickets are fetched by the section's leaf group ids with search applied, and each
            // one records its position in that section's ChildLeafGroups.
            var tickets = (await m_leafGroupRepository.GetRepositoryBySectionStableId(sectionStableId) // билеты
                                                     .GetListByStableIdListAsync(section.ChildLeafGroups, search) // по стабильным идентификаторам
                                                     .ConfigureAwait(false))
                         .GetVersionedElementsList(it => it.ToTicket())
                         .Select(ticket => new
                                           {
                                               ticket,
                                               localIndex = section.ChildLeafGroups.IndexOf(ticket.StableId)
                                           })
                         .ToList();

            // The key comes from ChildGroups itself, so it is present for every section the loop
            // visits.
            var sectionIndex = sectionIndexMap[sectionStableId];

            result.AddRange(tickets.Select(q => (sectionIndex, q.localIndex, q.ticket)));
        }

        // Sorting by section index, then local index: with ChildGroups [S1, S2], S1's ticket at
        // local index 2 comes before S2's tickets at 0 and 1.
        return result.AsValueEnumerable()
                     .OrderBy(t => t.sectionIndex)
                     .ThenBy(t => t.localIndex)
                     .Select(t => t.ticket)
                     .ToArray();
    }

    /// <inheritdoc/>
    public virtual async Task<IReadOnlyList<Ticket>> GetTicketListBySectionAsync(
        Guid    sectionId,
        String? search = null
    )
    {
        // The section must exist; its ChildLeafGroups define both which tickets load and their
        // order.
        var sectionRepository = m_groupRepository.GetRepositoryBySectionStableId(sectionId);        // разделы
        var section           = await sectionRepository.GetByStableIdAsync(sectionId).ConfigureAwait(false) ?? throw new InvalidOperationException($"Не найден раздел: {sectionId}"); // по идентификатору

        var ticketRepository = m_leafGroupRepository.GetRepositoryBySectionStableId(sectionId); // билеты
        
        // No leaf groups means no tickets, so the ticket repository is not queried.
        if (section.ChildLeafGroups == null || section.ChildLeafGroups.Count == 0)
            return [];
        
        // Tickets follow the section's ChildLeafGroups order after search filtering; the
        // Int32.MaxValue fallback would place unknown positions last.
        return (await ticketRepository.GetListByStableIdListAsync(section.ChildLeafGroups, search).ConfigureAwait(false))
              .GetVersionedElementsList(it => it.ToTicket())
              .OrderBy(it => section.ChildLeafGroups?.IndexOf(it.StableId) ?? Int32.MaxValue)
              .ToArray();
    }

    /// <inheritdoc/>
    public virtual async Task<Theme?> GetThemeByCategoryPackAsync(
        Guid categoryPackId,
        Guid themeId
    )
    {
        // First-hit search for the theme across the pack's sections in ChildGroups order.
        var pack = await m_groupRepository.GetRepositoryByCategoryPackStableId(categoryPackId)
                                          .GetByStableIdAsync(categoryPackId)
                                          .ConfigureAwait(false) ?? throw new InvalidOperationException($"Не найден пакет категорий: {categoryPackId}");;

        // An empty pack returns null.
        if (pack.ChildGroups == null || pack.ChildGroups.Count == 0)
            return null;

        foreach (var sectionStableId in pack.ChildGroups)
        {
            // A non-null theme from any section ends the search.
            var theme = await m_leafGroupRepository.GetRepositoryBySectionStableId(sectionStableId)
                                                 .GetByIdAsync(themeId)
                                                 .ConfigureAwait(false);
            
            if (theme != null)
                return theme.ToTheme();
        }

        // No section in the pack holds the theme.
        return null;
    }

    /// <inheritdoc/>
    public virtual async Task<Theme?> GetThemeBySectionAsync(
        Guid sectionId,
        Guid themeId
    )
    {
        // The throw covers only an unresolved repository; a missing theme yields null.
        return (await (m_leafGroupRepository.GetRepositoryBySectionStableId(sectionId) ?? throw new InvalidOperationException($"Не найден раздел: {sectionId}"))
                                          .GetByIdAsync(themeId)
                                          .ConfigureAwait(false))?.ToTheme();
    }

    /// <inheritdoc/>
    public virtual async Task<IReadOnlyList<Theme>> GetThemeListByCategoryPackAsync(
        Guid    categoryPackId,
        String? search = null
    )
    {
        // The pack must exist; themes from all its sections are merged into one list ordered by
        // section, then by theme position.
        var pack = await m_groupRepository.GetRepositoryByCategoryPackStableId(categoryPackId)
                                          .GetByStableIdAsync(categoryPackId)
                                          .ConfigureAwait(false) ?? throw new InvalidOperationException($"Не найден пакет категорий: {categoryPackId}");;

        if (pack.ChildGroups == null || pack.ChildGroups.Count == 0)
            return [];

        // The two indexes keep pack order first and theme order within the theme container second.
        var result = new List<(Int32 sectionIndex, Int32 localIndex, Theme theme)>();

        // Maps section id to its position in ChildGroups for the final sort.
        var sectionIndexMap = pack.ChildGroups
                                  .AsValueEnumerable()
                                  .Select((id, index) => new { id, index })
                                  .ToDictionary(
                                      x => x.id,
                                      x => x.index
                                  );

        foreach (var sectionStableId in pack.ChildGroups)
        {
            // One group repository serves both the section and its theme container group.
            var sectionRepository = m_groupRepository.GetRepositoryBySectionStableId(sectionStableId);

            var section = await sectionRepository.GetByStableIdAsync(sectionStableId).ConfigureAwait(false);

            // A missing section is skipped.
            if (section == null)
                continue;

            // The theme container is the section's first child group; a section with no child
            // groups throws and aborts the whole call, unlike the skips around it.
            var themeSectionStableStableId = section.ChildGroups?.FirstOrDefault() ?? throw new InvalidOperationException($"Не найдены темя для раздела: {sectionStableId}");
            var themeSection               = await sectionRepository.GetByStableIdAsync(themeSectionStableStableId).ConfigureAwait(false);
            // A missing or empty theme container skips this section.
            if (themeSection?.ChildLeafGroups == null || themeSection.ChildLeafGroups.Count == 0)
                continue;

            // Theme ids come from the container's ChildLeafGroups but are read through the outer
            // section's leaf group repository, with search applied.
            var themes = (await m_leafGroupRepository.GetRepositoryBySectionStableId(sectionStableId) // темы
                                                    .GetListByStableIdListAsync(themeSection.ChildLeafGroups, search) // по стабильным идентификаторам
                                                    .ConfigureAwait(false))
                        .GetVersionedElementsList(it => it.ToTheme())
                        .Select(ticket => new
                                          {
                                              ticket,
                                              localIndex = themeSection.ChildLeafGroups.IndexOf(ticket.StableId)
                                          })
                        .ToList();

            // Index lookup for the section, used as the primary sort key.
            var sectionIndex = sectionIndexMap[sectionStableId];

            result.AddRange(themes.Select(q => (sectionIndex, q.localIndex, q.ticket)));
        }

        // Themes end up grouped by section in pack order, each group in its container's order.
        return result.AsValueEnumerable()
                     .OrderBy(t => t.sectionIndex)
                     .ThenBy(t => t.localIndex)
                     .Select(t => t.theme)
                     .ToArray();
    }

    /// <inheritdoc/>
    public virtual async Task<IReadOnlyList<Theme>> GetThemeListBySectionAsync(
        Guid    sectionId,
        String? search = null
    )
    {
        // Both repositories are resolved for the same section id before any query.
        var sectionRepository = m_groupRepository.GetRepositoryBySectionStableId(sectionId);        // разделы
        var themeRepository   = m_leafGroupRepository.GetRepositoryBySectionStableId(sectionId); // темы

        var section = await sectionRepository.GetByStableIdAsync(sectionId).ConfigureAwait(false) ?? throw new InvalidOperationException($"Не найден раздел: {sectionId}"); // по идентификатору
        // The early return checks the section's own ChildLeafGroups, although the themes
        // themselves come from the container's list below.
        if (section.ChildLeafGroups == null || section.ChildLeafGroups.Count == 0)
            return [];

        // The first child group is taken as the theme container; a section with no child groups
        // throws.
        var themeSectionStableStableId = section.ChildGroups?.FirstOrDefault() ?? throw new InvalidOperationException($"Не найдены темя для раздела: {sectionId}");

        // The container is read through the section's repository; a missing or empty container
        // gives an empty list.
        var themeSection = await sectionRepository.GetByStableIdAsync(themeSectionStableStableId).ConfigureAwait(false); // разделы тем по идентификатору
        if (themeSection?.ChildLeafGroups == null || themeSection.ChildLeafGroups.Count == 0)
            return [];

        // Search filters the themes fetched by the container's leaf ids.
        var themes = await themeRepository.GetListByStableIdListAsync(themeSection.ChildLeafGroups, search).ConfigureAwait(false);

        // Themes follow the container's ChildLeafGroups order; the Int32.MaxValue fallback would
        // place unknown positions last.
        return themes.GetVersionedElementsList(it => it.ToTheme())
                     .OrderBy(it => themeSection.ChildLeafGroups?.IndexOf(it.StableId) ?? Int32.MaxValue)
                     .ToArray();
    }
}
