/*
 * Builds a read-only catalog from one database. A category pack group is found by name, its child
 * groups are sections, each section's leaf groups are tickets, and each ticket lists the stable
 * ids of its questions. InitializeCatalogAsync is protected and must run before section and ticket
 * queries. It fills the section stable id set those queries use, so without it they query with no
 * ids. Every query goes back to the repositories, converts records with GetVersionedElementsList
 * and restores the order given by the parent's id list. Question and image queries do not depend
 * on initialization.
 */
namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer.SingleDatabaseReadOnlyCatalogizer
{
    using System.Linq;
    using Dorleria.Catalogizer.Repositories;
    using Dorleria.Utilities.Catalogizer.Data;
    using Dorleria.Utilities.Catalogizer.Data.Catalog;
    using Dorleria.Utilities.Catalogizer.Data.Extensions;
    using Dorleria.Utilities.Catalogizer.Data.Functions;

    /// <summary>
    /// Базовый класс для простого каталогизатора, который выгружает все данные одной БД
    /// </summary>
    public abstract class SelfPropelledSingleDatabaseReadOnlyCatalogizer
        : ISelfPropelledSingleDatabaseReadOnlyCatalogizer
    {
        #region Fields

        /// <summary>
        /// Репозиторий для групп
        /// </summary>
        private readonly ICatalogReadOnlyRepository<CatalogGroup> m_groupReadOnlyRepository;

        /// <summary>
        /// Репозиторий для листовых групп
        /// </summary>
        private readonly ICatalogReadOnlyRepository<CatalogLeafGroup> m_leafGroupReadOnlyRepository;

        /// <summary>
        /// Репозиторий для вопросов
        /// </summary>
        private readonly ICatalogReadOnlyRepository<CatalogQuestion> m_questionsReadOnlyRepository;

        /// <summary>
        /// Репозиторий для информации об изображениях
        /// </summary>
        private readonly ICatalogReadOnlyRepository<CatalogImageInfo> m_imageInfosReadOnlyRepository;

        /// <summary>
        /// Name passed to GetListAsync to find the category pack group; when several groups match,
        /// only the first is used.
        /// </summary>
        private readonly string m_categoryPackName;

        /// <summary>
        /// Группа с разделами
        /// </summary>
        private CatalogGroup m_categoryPack;

        /// <summary>
        /// Stable ids of the sections, taken from the pack's ChildGroups. It stays empty until
        /// InitializeCatalogAsync finds a pack with child groups, and it also sets the section
        /// order in GetSectionsListAsync.
        /// </summary>
        private System.Collections.Generic.HashSet<System.Guid> m_sectionStableIdList;

        /// <summary>
        /// Maps a ticket's Id, not its stable id, to the stable ids of its questions. It is only
        /// ever added to, so repeated initialization merges into existing sets.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.HashSet<System.Guid>> m_questionStableIdListInTicket;
        #endregion

        protected SelfPropelledSingleDatabaseReadOnlyCatalogizer(
        ICatalogReadOnlyRepository<CatalogGroup> groupReadOnlyRepository,
        ICatalogReadOnlyRepository<CatalogLeafGroup> leafGroupReadOnlyRepository,
        ICatalogReadOnlyRepository<CatalogQuestion> questionsReadOnlyRepository,
        ICatalogReadOnlyRepository<CatalogImageInfo> imageInfosReadOnlyRepository,
        string categoryPackName)
        {
            m_groupReadOnlyRepository = groupReadOnlyRepository;
            m_leafGroupReadOnlyRepository = leafGroupReadOnlyRepository;
            m_questionsReadOnlyRepository = questionsReadOnlyRepository;
            m_imageInfosReadOnlyRepository = imageInfosReadOnlyRepository;
            m_categoryPackName = categoryPackName;

            // Starts empty, so section and ticket queries run with no ids before initialization
            // instead of failing on null.
            m_sectionStableIdList = new System.Collections.Generic.HashSet<System.Guid>();
            m_questionStableIdListInTicket = new System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.HashSet<System.Guid>>();
        }

        #region Protected methods

        protected virtual async System.Threading.Tasks.Task InitializeCatalogAsync()
        {
            // Получаем все группы с заданным именем
            var catalogGroups = await m_groupReadOnlyRepository
                .GetListAsync(m_categoryPackName)
                .ConfigureAwait(false);

            // Берём первую группу
            m_categoryPack = catalogGroups.FirstOrDefault();

            // Инициализируем список Стабильных Идентификаторов разделов
            if (m_categoryPack?.ChildGroups != null)
            {
                // The ids go into a new set that replaces the old one in one step. Duplicates in
                // ChildGroups collapse. When ChildGroups is null, this block is skipped and the
                // previous set is kept.
                var ids = new System.Collections.Generic.HashSet<System.Guid>();
                foreach (var id in m_categoryPack?.ChildGroups)
                {
                    ids.Add(id);
                }
                m_sectionStableIdList = ids;
            }

            // Получаем разделы
            catalogGroups = m_sectionStableIdList.Count == 0
                ? System.Array.Empty<CatalogGroup>()
                : await m_groupReadOnlyRepository
                    .GetListByStableIdListAsync(m_categoryPack?.ChildGroups)
                    .ConfigureAwait(false);

            // Sections are processed one after another, each awaited before the next starts.
            foreach (var section in catalogGroups)
            {
                await InitializeTicketsGroupsDataAsync(section).ConfigureAwait(false);
            }
        }

        private async System.Threading.Tasks.Task InitializeTicketsGroupsDataAsync(CatalogGroup section)
        {
            // Loads the section's tickets by the stable ids listed in ChildLeafGroups.
            var ticketGroups = await m_leafGroupReadOnlyRepository
                .GetListByStableIdListAsync(section.ChildLeafGroups)
                .ConfigureAwait(false);

            // The stable ids are copied out, and each ticket is then loaded again on its own in
            // InitializeQuestionDataAsync. That costs one repository call per ticket.
            var ticketStableIdArray = ticketGroups.Select(group => group.StableId).ToArray();

            foreach (var ticketStableId in ticketStableIdArray)
            {
                await InitializeQuestionDataAsync(ticketStableId).ConfigureAwait(false);
            }
        }

        private async System.Threading.Tasks.Task InitializeQuestionDataAsync(System.Guid ticketStableId)
        {
            // Takes the first result. The repository is expected to return at least one group for
            // the stable id, because indexing an empty result throws.
            var ticketGroup = (await m_leafGroupReadOnlyRepository
                .GetListByStableIdListAsync(new[] { ticketStableId })
                .ConfigureAwait(false))[0];

            // Creates the set once per ticket Id; later calls for the same ticket add to the
            // existing set.
            if (!m_questionStableIdListInTicket.ContainsKey(ticketGroup.Id))
            {
                m_questionStableIdListInTicket[ticketGroup.Id] = new System.Collections.Generic.HashSet<System.Guid>();
            }

            var stableIdArray = ticketGroup.QuestionList;
            if (stableIdArray != null)
            {
                foreach (var stableId in stableIdArray)
                {
                    m_questionStableIdListInTicket[ticketGroup.Id].Add(stableId);
                }
            }
        }

        #endregion

        /// <inheritdoc />
        public async System.Threading.Tasks.Task<System.Collections.Generic.IReadOnlyList<Section>> GetSectionsListAsync(string search = null)
        {
            // The search filter narrows the result; the ids come from the set filled during
            // initialization.
            var catalogGroup = await m_groupReadOnlyRepository
                .GetListByStableIdListAsync(m_sectionStableIdList.ToArray(), search)
                .ConfigureAwait(false);

            // Sorts by each section's position in a list made from the set. An id that is not
            // found gets -1 and sorts first. Example: list [A, B, C] and results C, A give indices
            // 2 and 0, so the output is A then C.
            return catalogGroup
                .GetVersionedElementsList(it => it.ToSection())
                .OrderBy(it => m_sectionStableIdList.ToList().IndexOf(it.StableId))
                .ToArray();
        }

        /// <inheritdoc />
        public async System.Threading.Tasks.Task<System.Collections.Generic.IReadOnlyList<Ticket>> GetTicketListAsync(string search = null)
        {
            // Получаем все разделы и берём первый
            var category = (await m_groupReadOnlyRepository
                .GetListByStableIdListAsync(m_sectionStableIdList.ToArray())
                .ConfigureAwait(false)).FirstOrDefault();

            // Only the first section's tickets are returned. A missing section or a null
            // ChildLeafGroups gives an empty list. The order below follows ChildLeafGroups, with
            // -1 (not found) sorting first.
            var catalogLeafGroup = category?.ChildLeafGroups == null ? System.Array.Empty<CatalogLeafGroup>()
                : await m_leafGroupReadOnlyRepository
                    .GetListByStableIdListAsync(category.ChildLeafGroups, search)
                    .ConfigureAwait(false);

            // Возвращаем список наших модельных элементов нужного типа
            return catalogLeafGroup
                .GetVersionedElementsList(it => it.ToTicket())
                .OrderBy(it => category?.ChildLeafGroups?.IndexOf(it.StableId))
                .ToArray();
        }

        /// <inheritdoc />
        public async System.Threading.Tasks.Task<System.Collections.Generic.IReadOnlyList<Question>> GetQuestionsListByTicketIdAsync(System.Guid ticketId)
        {
            // Looks the ticket up by Id, not by stable id as the list queries do.
            var ticket = await m_leafGroupReadOnlyRepository
                .GetByIdAsync(ticketId)
                .ConfigureAwait(false);

            // A missing ticket, or one without a question list, gives an empty list rather than
            // null.
            if (ticket?.QuestionList == null)
            {
                return System.Array.Empty<Question>();
            }

            // Questions are ordered by their position in QuestionList and then numbered from 1.
            // Example: QuestionList [Q7, Q3] gives Q7 Ordinal 1 and Q3 Ordinal 2. Because with
            // produces record copies, the converted objects themselves keep their earlier Ordinal.
            return (await m_questionsReadOnlyRepository
                .GetListByStableIdListAsync(ticket.QuestionList)
                .ConfigureAwait(false))
                .GetVersionedElementsList(it => it.ToQuestion())
                .OrderBy(it => ticket.QuestionList.IndexOf(it.StableId))
                .ToArray()
                .Select((it, index) => it with { Ordinal = (index + 1) })
                .ToArray();
        }

        /// <inheritdoc />
        public async System.Threading.Tasks.Task<System.Collections.Generic.IReadOnlyList<ImageInfo>> GetImagesInfoListAsync(string search = null)
        {
            // Not limited to the category pack: every image info that matches the search is
            // returned.
            var catalogImages = await m_imageInfosReadOnlyRepository.GetListAsync(search).ConfigureAwait(false);

            // The newest ChangingDate comes first.
            return catalogImages
                .GetVersionedElementsList(it => it.ToImageInfo())
                .OrderByDescending(it => it.ChangingDate)
                .ToArray();
        }

        /// <inheritdoc />
        public async System.Threading.Tasks.Task<ImageInfo?> GetImageInfoAsync(System.Guid id)
        {
            // Returns null when the repository returns null for the id.
            return (await m_imageInfosReadOnlyRepository.GetByIdAsync(id).ConfigureAwait(false))?.ToImageInfo();
        }
    }
}
