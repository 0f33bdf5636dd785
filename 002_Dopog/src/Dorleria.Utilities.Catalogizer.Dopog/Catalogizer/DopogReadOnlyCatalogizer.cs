/*
 * Loads a read-only catalog of exam categories, tickets, questions and images from four
 * repositories. InitializeAsync must run first. It walks the group tree once: from the single
 * current root group named RootGroupName, to each category, to that category's one
 * OfficialTicketsName group and its ticket stable ids. It checks each link and stores the result
 * as an immutable CatalogState. Later calls read that snapshot to find or check a category. They
 * then fetch the tickets, questions or images from the repositories on every call and sort them in
 * a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorleria.Catalogizer.Repositories;
using Dorleria.Utilities.Catalogizer.Data;
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using Dorleria.Utilities.Catalogizer.Data.Extensions;
using Dorleria.Utilities.Catalogizer.Data.Functions;
using Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer.ReadOnlyCatalogizer;

namespace Dorleria.Utilities.Catalogizer.Dopog.Catalogizer
{
    public sealed class DopogReadOnlyCatalogizer : IDopogReadOnlyCatalogizer, IGibddLikeReadOnlyCatalogizer
    {
        private const string RootGroupName = "Перевозка опасных грузов";
        private const string OfficialTicketsName = "Официальные экзаменационные билеты";

        private readonly ICatalogReadOnlyRepository<CatalogGroup> m_groupRepository;
        private readonly ICatalogReadOnlyRepository<CatalogLeafGroup> m_leafGroupRepository;
        private readonly ICatalogReadOnlyRepository<CatalogQuestion> m_questionRepository;
        private readonly ICatalogReadOnlyRepository<CatalogImageInfo> m_imageInfoRepository;
        /// <summary>
        /// Allows one build at a time, so two concurrent InitializeAsync calls cannot interleave
        /// their repository reads and state assignment.
        /// </summary>
        private readonly SemaphoreSlim m_initializeSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Null until the first successful build; GetState turns that null into an
        /// InvalidOperationException for every public read.
        /// </summary>
        private CatalogState m_state;

        public DopogReadOnlyCatalogizer(
            ICatalogReadOnlyRepository<CatalogGroup> groupRepository,
            ICatalogReadOnlyRepository<CatalogLeafGroup> leafGroupRepository,
            ICatalogReadOnlyRepository<CatalogQuestion> questionRepository,
            ICatalogReadOnlyRepository<CatalogImageInfo> imageInfoRepository)
        {
            m_groupRepository = groupRepository ?? throw new ArgumentNullException(nameof(groupRepository));
            m_leafGroupRepository = leafGroupRepository ?? throw new ArgumentNullException(nameof(leafGroupRepository));
            m_questionRepository = questionRepository ?? throw new ArgumentNullException(nameof(questionRepository));
            m_imageInfoRepository = imageInfoRepository ?? throw new ArgumentNullException(nameof(imageInfoRepository));
        }

        public async Task InitializeAsync()
        {
            await m_initializeSemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // The field is assigned only after the build succeeds, so a build that throws
                // leaves the previous snapshot, or null, in place. Readers do not take the
                // semaphore; they see either the old or the new snapshot.
                m_state = await BuildStateAsync().ConfigureAwait(false);
            }
            finally
            {
                m_initializeSemaphore.Release();
            }
        }

        public Task<IReadOnlyList<CategoryPack>> GetCategoryPackListAsync()
        {
            // The order of the packs follows the order of the root group's ChildGroups list, as
            // captured during the build.
            return Task.FromResult<IReadOnlyList<CategoryPack>>(GetState().CategoryEntries
                .Select(entry => new CategoryPack
                {
                    Id = entry.Category.Id,
                    Name = entry.Category.Name
                })
                .ToArray());
        }

        public Task<IReadOnlyList<Theme>> GetThemesListAsync(string search = null)
        {
            // Throws if InitializeAsync has not run, before returning the empty list.
            _ = GetState();
            return Task.FromResult<IReadOnlyList<Theme>>(Array.Empty<Theme>());
        }

        public Task<IReadOnlyList<Theme>> GetThemesListAsync(Guid categoryPackId, string search = null)
        {
            // Throws KeyNotFoundException for an unknown category even though the result is always
            // empty.
            _ = GetCategoryEntry(categoryPackId);
            return Task.FromResult<IReadOnlyList<Theme>>(Array.Empty<Theme>());
        }

        public async Task<IReadOnlyList<Ticket>> GetTicketListAsync(Guid categoryPackId, string search = null)
        {
            var entry = GetCategoryEntry(categoryPackId);
            // The search string is passed to the repository, so the result may be a filtered
            // subset of the category's tickets.
            var leafGroups = await m_leafGroupRepository
                .GetListByStableIdListAsync(entry.TicketLeafGroupStableIds, search)
                .ConfigureAwait(false);
            var tickets = VersionObjectsFunctions.GetVersionedElementsList(leafGroups, leafGroup => leafGroup.ToTicket());
            // Maps each stable id to its position in the category's ticket list. ToDictionary
            // cannot meet a duplicate key here because the build rejects repeated ticket stable
            // ids.
            var order = entry.TicketLeafGroupStableIds
                .Select((stableId, index) => new { StableId = stableId, Index = index })
                .ToDictionary(item => item.StableId, item => item.Index);

            // Tickets keep the category's list order. For the list [B, A], B sorts first with
            // index 0 and A second with index 1. Any ticket whose stable id is not in the map goes
            // after all listed ones, ordered by StableId.
            return tickets
                .OrderBy(ticket => order.TryGetValue(ticket.StableId, out var index) ? index : int.MaxValue)
                .ThenBy(ticket => ticket.StableId)
                .ToArray();
        }

        public async Task<IReadOnlyList<Question>> GetQuestionsListByTestIdAsync(Guid testId, Guid categoryPackId)
        {
            var entry = GetCategoryEntry(categoryPackId);
            // testId is a version Id, not a stable id, so any version of a ticket that the
            // repository returns is accepted.
            var leafGroup = await m_leafGroupRepository.GetByIdAsync(testId).ConfigureAwait(false);
            if (leafGroup == null)
            {
                throw new KeyNotFoundException($"Не найден билет с идентификатором {testId}.");
            }
            // Membership is checked by StableId against the snapshot, so a ticket from another
            // category is rejected even when it exists.
            if (!entry.TicketLeafGroupStableIds.Contains(leafGroup.StableId))
            {
                throw new InvalidOperationException($"Билет {testId} не принадлежит категории {categoryPackId}.");
            }
            // An empty or null question list returns early without a repository call.
            if (leafGroup.QuestionList == null || leafGroup.QuestionList.Count == 0)
            {
                return Array.Empty<Question>();
            }

            var questions = await m_questionRepository
                .GetListByStableIdListAsync(leafGroup.QuestionList)
                .ConfigureAwait(false);
            var versionedQuestions = VersionObjectsFunctions.GetVersionedElementsList(questions, question => question.ToQuestion());
            // QuestionList must not repeat a stable id, since ToDictionary throws
            // ArgumentException on a duplicate key.
            var order = leafGroup.QuestionList
                .Select((stableId, index) => new { StableId = stableId, Index = index })
                .ToDictionary(item => item.StableId, item => item.Index);

            // Ordinal is renumbered from 1 after sorting, replacing whatever the stored value was.
            // For the QuestionList [Q3, Q1], Q3 gets Ordinal 1 and Q1 gets Ordinal 2.
            return versionedQuestions
                .OrderBy(question => order.TryGetValue(question.StableId, out var index) ? index : int.MaxValue)
                .ThenBy(question => question.StableId)
                .Select((question, index) => question with { Ordinal = index + 1 })
                .ToArray();
        }

        public async Task<IReadOnlyList<ImageInfo>> GetImagesInfoListAsync(string search = null)
        {
            // Images do not depend on the catalog tree, but the call still requires
            // InitializeAsync to have run.
            _ = GetState();
            var imagesInfo = await m_imageInfoRepository.GetListAsync(search).ConfigureAwait(false);
            // Newest ChangingDate comes first. Ties are broken by StableId and then by Id, so
            // equal dates still produce a stable order.
            return VersionObjectsFunctions.GetVersionedElementsList(imagesInfo, imageInfo => imageInfo.ToImageInfo())
                .OrderByDescending(imageInfo => imageInfo.ChangingDate)
                .ThenBy(imageInfo => imageInfo.StableId)
                .ThenBy(imageInfo => imageInfo.Id)
                .ToArray();
        }

        public async Task<ImageInfo> GetImageInfoAsync(Guid id)
        {
            _ = GetState();
            var imageInfo = await m_imageInfoRepository.GetByIdAsync(id).ConfigureAwait(false);
            // Returns null when the repository finds no image with this id.
            return imageInfo?.ToImageInfo();
        }

        private async Task<CatalogState> BuildStateAsync()
        {
            // The repository search by name may return loose matches, so the list is narrowed to
            // exact names and to current versions, meaning those with no ReplacedById.
            var rootGroupCandidates = (await m_groupRepository.GetListAsync(RootGroupName).ConfigureAwait(false))
                .Where(group => group.Name == RootGroupName && !group.ReplacedById.HasValue)
                .ToArray();

            if (rootGroupCandidates.Length == 0)
            {
                throw new InvalidOperationException("Не найдена корневая группа «Перевозка опасных грузов».");
            }
            if (rootGroupCandidates.Length > 1)
            {
                throw new InvalidOperationException("Найдено несколько корневых групп с именем «Перевозка опасных грузов».");
            }

            // A root with null ChildGroups yields a state with zero categories rather than an
            // error.
            IReadOnlyList<Guid> categoryStableIds = rootGroupCandidates[0].ChildGroups ?? new List<Guid>();
            var categories = await LoadGroupsAndValidateAsync(
                    categoryStableIds,
                    "корневой группы «Перевозка опасных грузов»")
                .ConfigureAwait(false);

            var entries = new List<DopogCategoryEntry>(categories.Count);
            // Keyed by the category's version Id, which is also the CategoryPack Id handed to
            // callers.
            var entriesByCategoryId = new Dictionary<Guid, DopogCategoryEntry>();
            // Records which category owns each ticket stable id, so that a ticket listed under two
            // categories is caught.
            var categoryIdByTicketStableId = new Dictionary<Guid, Guid>();

            foreach (var category in categories)
            {
                IReadOnlyList<Guid> categoryChildrenStableIds = category.ChildGroups ?? new List<Guid>();
                var categoryChildren = await LoadGroupsAndValidateAsync(
                        categoryChildrenStableIds,
                        $"категории «{category.Name}» ({category.Id})")
                    .ConfigureAwait(false);
                // Only current versions with the exact name count. Zero or several matches abort
                // the whole build, because tickets must come from one unambiguous source.
                var officialTicketGroups = categoryChildren
                    .Where(group => group.Name == OfficialTicketsName && !group.ReplacedById.HasValue)
                    .ToArray();

                if (officialTicketGroups.Length == 0)
                {
                    throw new InvalidOperationException(
                        $"В категории «{category.Name}» ({category.Id}) отсутствует группа " +
                        "«Официальные экзаменационные билеты».");
                }
                if (officialTicketGroups.Length > 1)
                {
                    throw new InvalidOperationException(
                        $"В категории «{category.Name}» ({category.Id}) найдено несколько групп " +
                        "«Официальные экзаменационные билеты».");
                }

                var officialTicketGroup = officialTicketGroups[0];
                // ToArray gives the entry its own array, so the list stored in the snapshot is
                // separate from the group's ChildLeafGroups collection.
                IReadOnlyList<Guid> ticketStableIds = officialTicketGroup.ChildLeafGroups?.ToArray() ?? Array.Empty<Guid>();
                await ValidateLeafGroupsAsync(ticketStableIds, category).ConfigureAwait(false);

                var entry = new DopogCategoryEntry(category, officialTicketGroup.StableId, ticketStableIds);
                // A stable id repeated in the root's ChildGroups makes LoadGroupsAndValidateAsync
                // return the same category twice. This check turns that into an error instead of a
                // Dictionary.Add exception.
                if (entriesByCategoryId.ContainsKey(category.Id))
                {
                    throw new InvalidOperationException(
                        $"Идентификатор категории {category.Id} встречается в каталоге несколько раз.");
                }

                entriesByCategoryId.Add(category.Id, entry);
                foreach (var ticketStableId in ticketStableIds)
                {
                    // The first category to list a ticket claims it. A later category listing the
                    // same ticket stops the build, naming both categories.
                    if (!categoryIdByTicketStableId.ContainsKey(ticketStableId))
                    {
                        categoryIdByTicketStableId.Add(ticketStableId, category.Id);
                        continue;
                    }

                    var existingCategoryId = categoryIdByTicketStableId[ticketStableId];
                    throw new InvalidOperationException(
                        $"Билет {ticketStableId} одновременно принадлежит категориям " +
                        $"{existingCategoryId} и {category.Id}.");
                }

                // The entry is added only after all of its checks pass, so an exception never
                // leaves a partial entry in the list.
                entries.Add(entry);
            }

            return new CatalogState(
                entries.ToArray(),
                entriesByCategoryId,
                categoryIdByTicketStableId);
        }

        private async Task<IReadOnlyList<CatalogGroup>> LoadGroupsAndValidateAsync(
            IReadOnlyList<Guid> stableIds,
            string ownerDescription)
        {
            // An empty list returns at once without a repository call.
            if (stableIds.Count == 0)
            {
                return Array.Empty<CatalogGroup>();
            }

            var groups = await m_groupRepository.GetListByStableIdListAsync(stableIds).ConfigureAwait(false);
            // Only current versions are kept, grouped by StableId, so each stable id should map to
            // exactly one current group.
            var actualGroupsByStableId = groups
                .Where(group => !group.ReplacedById.HasValue)
                .GroupBy(group => group.StableId)
                .ToDictionary(group => group.Key, group => group.ToArray());

            var result = new List<CatalogGroup>(stableIds.Count);
            // The result follows the order of the requested stable ids, not the order the
            // repository returns. A stable id repeated in the input appears twice in the output.
            foreach (var stableId in stableIds)
            {
                // A stable id whose only versions are replaced ones counts as not found.
                if (!actualGroupsByStableId.TryGetValue(stableId, out var actualGroups) || actualGroups.Length == 0)
                {
                    throw new InvalidOperationException($"Не найдена группа {stableId}, указанная в {ownerDescription}.");
                }
                if (actualGroups.Length > 1)
                {
                    throw new InvalidOperationException(
                        $"Для StableId группы {stableId} найдено несколько актуальных версий.");
                }

                result.Add(actualGroups[0]);
            }

            return result;
        }

        private async Task ValidateLeafGroupsAsync(IReadOnlyList<Guid> ticketStableIds, CatalogGroup category)
        {
            if (ticketStableIds.Count == 0)
            {
                return;
            }

            // For the list [T1, T2, T1] there are 2 distinct ids against a count of 3, so the
            // build fails before any repository call.
            var distinctStableIds = ticketStableIds.Distinct().ToArray();
            if (distinctStableIds.Length != ticketStableIds.Count)
            {
                throw new InvalidOperationException(
                    $"В категории «{category.Name}» ({category.Id}) список экзаменационных билетов " +
                    "содержит повторяющиеся StableId.");
            }

            var leafGroups = await m_leafGroupRepository
                .GetListByStableIdListAsync(ticketStableIds)
                .ConfigureAwait(false);
            // Only current ticket versions count. A ticket whose only versions are replaced ones
            // is reported as missing.
            var actualStableIds = new HashSet<Guid>(leafGroups
                .Where(leafGroup => !leafGroup.ReplacedById.HasValue)
                .Select(leafGroup => leafGroup.StableId));
            // All missing stable ids are collected, in list order, so a single exception message
            // names all of them.
            var missingStableIds = ticketStableIds.Where(stableId => !actualStableIds.Contains(stableId)).ToArray();

            if (missingStableIds.Length > 0)
            {
                throw new InvalidOperationException(
                    $"В категории «{category.Name}» ({category.Id}) не найдены экзаменационные билеты: " +
                    string.Join(", ", missingStableIds) + ".");
            }
        }

        private CatalogState GetState()
        {
            return m_state ?? throw new InvalidOperationException(
                "Каталогизатор ДОПОГ не инициализирован. Вызовите InitializeAsync().");
        }

        private DopogCategoryEntry GetCategoryEntry(Guid categoryPackId)
        {
            // The lookup uses the category version Id stored in the snapshot. An id from before a
            // re-initialization may no longer match.
            if (!GetState().EntriesByCategoryId.TryGetValue(categoryPackId, out var entry))
            {
                throw new KeyNotFoundException($"Не найдена категория {categoryPackId}.");
            }

            return entry;
        }

        /// <summary>
        /// An immutable snapshot built by BuildStateAsync and replaced as a whole by
        /// InitializeAsync. Readers never see a half-built state.
        /// </summary>
        private sealed class CatalogState
        {
            public CatalogState(
                IReadOnlyList<DopogCategoryEntry> categoryEntries,
                IReadOnlyDictionary<Guid, DopogCategoryEntry> entriesByCategoryId,
                IReadOnlyDictionary<Guid, Guid> categoryIdByTicketStableId)
            {
                CategoryEntries = categoryEntries;
                EntriesByCategoryId = entriesByCategoryId;
                CategoryIdByTicketStableId = categoryIdByTicketStableId;
            }

            public IReadOnlyList<DopogCategoryEntry> CategoryEntries { get; }
            public IReadOnlyDictionary<Guid, DopogCategoryEntry> EntriesByCategoryId { get; }
            public IReadOnlyDictionary<Guid, Guid> CategoryIdByTicketStableId { get; }
        }
    }
}
