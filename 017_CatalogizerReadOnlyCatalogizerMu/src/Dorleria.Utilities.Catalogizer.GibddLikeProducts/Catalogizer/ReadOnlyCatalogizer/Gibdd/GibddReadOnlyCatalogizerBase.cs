using Dorleria.Catalogizer.Repositories;
using Dorleria.Utilities.Catalogizer.Data;
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using Dorleria.Utilities.Catalogizer.Data.Extensions;
using Dorleria.Utilities.Catalogizer.Data.Functions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer.ReadOnlyCatalogizer.Gibdd
{
    /// <summary>
    /// Базовый класс для читаемого каталога Гибдд-подобного продукта
    /// </summary>
    public abstract class GibddReadOnlyCatalogizerBase : IGibddLikeReadOnlyCatalogizer
    {
        /// <summary>
        /// Корневая группа
        /// </summary>
        private readonly string m_rootGroupName;

        /// <summary>
        /// Репозиторий групп
        /// </summary>
        private readonly ICatalogReadOnlyRepository<CatalogGroup> m_groupReadOnlyRepository;

        /// <summary>
        /// Репозиторий листьев групп
        /// </summary>
        private readonly ICatalogReadOnlyRepository<CatalogLeafGroup> m_leafGroupReadOnlyRepository;

        /// <summary>
        /// Репозиторий с вопросами
        /// </summary>
        private readonly ICatalogReadOnlyRepository<CatalogQuestion> m_questionsRepository;

        /// <summary>
        /// Репозиторий с информацией о картинках
        /// </summary>
        private readonly ICatalogReadOnlyRepository<CatalogImageInfo> m_imageInfosRepository;

        /// <summary>
        /// Список всех групп категоорий
        /// </summary>
        private IReadOnlyList<CatalogGroup> m_categoryPackGroupList = Array.Empty<CatalogGroup>();

        /// <summary>
        /// Список категорией в каждом листе
        /// </summary>
        private readonly Dictionary<Guid, HashSet<Guid>> m_categoryInLeafGroup = new Dictionary<Guid, HashSet<Guid>>();

        /// <summary>
        /// Список вопросов, отнесенных к категории
        /// </summary>
        private readonly Dictionary<Guid, HashSet<Guid>> m_questionStableIdListInCategory = new Dictionary<Guid, HashSet<Guid>>();

        /// <summary>
        /// Справочник идентификаторов тем
        /// </summary>
        private readonly HashSet<Guid> m_themeStableIdList = new HashSet<Guid>();

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="groupReadOnlyRepository">Репозиторий групп</param>
        /// <param name="leafGroupReadOnlyRepository">Репозиторий листьев групп</param>
        /// <param name="questionsReadOnlyRepository">Репозиторий с вопросами</param>
        /// <param name="imageInfosReadOnlyRepository">Репозиторий с информацией о картинках</param>
        /// <param name="rootGroupName">Корневая группа</param>
        protected GibddReadOnlyCatalogizerBase(
            ICatalogReadOnlyRepository<CatalogGroup> groupReadOnlyRepository,
            ICatalogReadOnlyRepository<CatalogLeafGroup> leafGroupReadOnlyRepository,
            ICatalogReadOnlyRepository<CatalogQuestion> questionsReadOnlyRepository,
            ICatalogReadOnlyRepository<CatalogImageInfo> imageInfosReadOnlyRepository,
            string rootGroupName)
        {
            m_groupReadOnlyRepository = groupReadOnlyRepository;
            m_leafGroupReadOnlyRepository = leafGroupReadOnlyRepository;
            m_questionsRepository = questionsReadOnlyRepository;
            m_imageInfosRepository = imageInfosReadOnlyRepository;
            m_rootGroupName = rootGroupName;
        }

        /// <summary>
        /// Получает категорию и проверяет её наличие
        /// </summary>
        /// <param name="categoryPackId">Идентификатор категории</param>
        /// <returns>Найденная категория</returns>
        private CatalogGroup GetCategoryPack(Guid categoryPackId)
        {
            // Throws for any id not loaded by InitializeCatalogAsync, including every call made
            // before initialization.
            return m_categoryPackGroupList.FirstOrDefault(c => c.Id == categoryPackId) ?? throw new NullReferenceException($"Не найдена категория: {categoryPackId}");
        }

        /// <summary>
        /// Получает список категорий
        /// </summary>
        /// <returns>Список, всех доступных, на текущий момент, категорий</returns>
        public Task<IReadOnlyList<CategoryPack>> GetCategoryPackListAsync() => Task.FromResult<IReadOnlyList<CategoryPack>>(
            m_categoryPackGroupList
                .OrderBy(it => it.Name)
                .Select(it => new CategoryPack
                {
                    Id = it.Id,
                    Name = it.Name
                })
                .ToArray());

        /// <summary>
        /// Получает список тем по структуре всего каталога
        /// </summary>
        /// <param name="search">Фильтр по теме</param>
        /// <returns>Список тем</returns>
        public async Task<IReadOnlyList<Theme>> GetThemesListAsync(string? search = null) => (await m_leafGroupReadOnlyRepository
            .GetListByStableIdListAsync(m_themeStableIdList.ToArray(), search)
            .ConfigureAwait(false))
            .GetVersionedElementsList(it => it.ToTheme())
            .OrderBy(it => m_themeStableIdList.ToList().IndexOf(it.StableId))
            .ToArray();

        /// <summary>
        /// Загружает темы в пределах указанной категории
        /// </summary>
        /// <param name="categoryPackId">Категория, в рамках которой нужно получить список тем</param>
        /// <param name="search">Фильтр по теме</param>
        /// <returns>Список тем</returns>
        public async Task<IReadOnlyList<Theme>> GetThemesListAsync(Guid categoryPackId, string? search = null)
        {
            var category = GetCategoryPack(categoryPackId);

            // A category without leaf groups returns an empty list without querying the
            // repository.
            IReadOnlyList<CatalogLeafGroup> list = category.ChildLeafGroups != null
                ? await m_leafGroupReadOnlyRepository
                    .GetListByStableIdListAsync(category.ChildLeafGroups, search)
                    .ConfigureAwait(false)
                : Array.Empty<CatalogLeafGroup>();

            // The sort follows the order of the category's ChildLeafGroups, so the catalog order
            // wins over the order the repository returns.
            return list
                .GetVersionedElementsList(it => it.ToTheme())
                .OrderBy(it => category.ChildLeafGroups?.IndexOf(it.StableId))
                .ToArray();
        }

        /// <summary>
        /// Загружает список тикетов в пределах указанной категории
        /// </summary>
        /// <param name="categoryPackId">Категория, в рамках которой нужно получить список билетов</param>
        /// <param name="search">Фильтр по тикету</param>
        /// <returns>Список тикетов</returns>
        public async Task<IReadOnlyList<Ticket>> GetTicketListAsync(Guid categoryPackId, string? search = null)
        {
            var category = GetCategoryPack(categoryPackId);
            var groups = category.ChildGroups != null
                ? await m_groupReadOnlyRepository
                    .GetListByStableIdListAsync(category.ChildGroups)
                    .ConfigureAwait(false) : null;
            // Only the first child group of the category is read as the ticket section.
            // Initialization, by contrast, collects tickets from every child group.
            var ticketSection = groups?.FirstOrDefault();

            IReadOnlyList<CatalogLeafGroup> list = ticketSection?.ChildLeafGroups != null
                ? await m_leafGroupReadOnlyRepository
                    .GetListByStableIdListAsync(ticketSection.ChildLeafGroups, search)
                    .ConfigureAwait(false)
                : Array.Empty<CatalogLeafGroup>();

            // The sort follows the ticket section's ChildLeafGroups order. When there is no
            // section, the list is empty.
            return list
                .GetVersionedElementsList(it => it.ToTicket())
                .OrderBy(it => ticketSection?.ChildLeafGroups?.IndexOf(it.StableId))
                .ToArray();
        }

        /// <summary>
        /// Загружает список вопросов по указанному идентификатору теста, для указанной категории
        /// </summary>
        /// <param name="testId">Идентификатор теста</param>
        /// <param name="categoryPackId">Категория, в рамках которой нужно получить вопросы</param>
        /// <returns>Полученный список вопросов</returns>
        public async Task<IReadOnlyList<Question>> GetQuestionsListByTestIdAsync(Guid testId, Guid categoryPackId)
        {
            var leafGroup = await m_leafGroupReadOnlyRepository
                .GetByIdAsync(testId)
                .ConfigureAwait(false);

            // An unknown test id, or a leaf group without a question list, yields an empty list
            // rather than an exception.
            if (leafGroup?.QuestionList == null)
            {
                return Array.Empty<Question>();
            }

            IReadOnlyList<CatalogQuestion> list;
            // A stable id registered as a theme during initialization is filtered by category. Any
            // other leaf group, such as a ticket, returns all its questions, and categoryPackId is
            // not used.
            if (m_themeStableIdList.Contains(leafGroup.StableId))
            {
                list = await GetQuestionListByThemeAsync(categoryPackId, leafGroup)
                    .ConfigureAwait(false);
            }
            else
            {
                list = await m_questionsRepository
                    .GetListByStableIdListAsync(leafGroup.QuestionList)
                    .ConfigureAwait(false);
            }

            // Questions follow their order in the leaf group's QuestionList, and Ordinal is
            // assigned after sorting, starting at 1. Example: three questions get 1, 2 and 3.
            // IndexOf returns -1 for an id that is not in the list, so such an item sorts first.
            return list
                .GetVersionedElementsList(it => it.ToQuestion())
                .OrderBy(it => leafGroup.QuestionList.IndexOf(it.StableId))
                .ToArray()
                .Select((it, index) => it with { Ordinal = index + 1 })
                .ToArray();
        }

        /// <summary>
        /// Загружает список вопросов по указанной теме, для указанной категории
        /// </summary>
        /// <param name="categoryPackId">Категория, в рамках которой нужно получить вопросы</param>
        /// <param name="theme">Идентификатор темы</param>
        /// <returns>Полученный список вопросов</returns>
        private async Task<IReadOnlyList<CatalogQuestion>> GetQuestionListByThemeAsync(Guid categoryPackId, CatalogLeafGroup theme)
        {
            var category = GetCategoryPack(categoryPackId);
            if (theme.QuestionList == null)
            {
                return Array.Empty<CatalogQuestion>();
            }

            // A theme question is kept for this category only when some ticket of the category
            // also lists it. Example: the theme lists A, B and C, and the category's tickets cover
            // B and C, so only B and C are requested. If the category has no entry in the map,
            // nothing is kept and the result is empty.
            var stableIdList = theme.QuestionList
                .Where(stableId => m_questionStableIdListInCategory.TryGetValue(category.Id, out var idSet) && idSet.Contains(stableId))
                .ToList();
            return await m_questionsRepository
                .GetListByStableIdListAsync(stableIdList)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Загружает список всех картинок
        /// </summary>
        /// <param name="search">Фильтр по имени картинки</param>
        /// <returns>Полученный список картинок</returns>
        public async Task<IReadOnlyList<ImageInfo>> GetImagesInfoListAsync(string? search = null) =>
            (await m_imageInfosRepository.GetListAsync(search).ConfigureAwait(false))
                .GetVersionedElementsList(it => it.ToImageInfo())
                .OrderByDescending(it => it.ChangingDate)
                .ToArray();

        /// <summary>
        /// Получает информацию о картинке по указанному идентификатору
        /// </summary>
        /// <param name="id">Идентификатор картинки</param>
        /// <returns>Полученная информация о картинке</returns>
        public async Task<ImageInfo?> GetImageInfoAsync(Guid id) =>
            (await m_imageInfosRepository.GetByIdAsync(id).ConfigureAwait(false))
            ?.ToImageInfo();

        /// <summary>
        /// Инициализация внутренних справочников
        /// </summary>
        protected virtual async Task InitializeCatalogAsync()
        {
            // The root is looked up by name and the first match is taken. Without a root, every
            // list stays empty, so GetCategoryPack throws for any id.
            var root = (await m_groupReadOnlyRepository.GetListAsync(m_rootGroupName).ConfigureAwait(false))
                .FirstOrDefault();
            if (root == null)
            {
                return;
            }

            IReadOnlyList<CatalogGroup> groupList = root.ChildGroups != null
                ? await m_groupReadOnlyRepository
                    .GetListByStableIdListAsync(root.ChildGroups)
                    .ConfigureAwait(false)
                : Array.Empty<CatalogGroup>();

            // Categories are the grandchildren of the root: root, then its child groups, then
            // their child groups. The next statement replaces groupList with that second level.
            var childChild = groupList?
                .Where(g => g.ChildGroups != null)
                .SelectMany(g => g.ChildGroups!)
                .ToArray();
            groupList = await m_groupReadOnlyRepository
                .GetListByStableIdListAsync(childChild)
                .ConfigureAwait(false);

            // The category list is published before the per-category indexes are filled.
            m_categoryPackGroupList = groupList;

            // Only categories with child groups are indexed. A category without them still appears
            // in GetCategoryPackListAsync, but it gets no question set, so theme queries in it
            // return nothing.
            var withChildGroups = m_categoryPackGroupList
                .Where(group => group.ChildGroups != null)
                .ToArray();
            foreach (var category in withChildGroups)
            {
                await InitializeLeafGroupsDataAsync(category)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Инициализация внутренних справочников, связанных с листьевыми группами
        /// </summary>
        /// <param name="category">Конкретная категория</param>
        private async Task InitializeLeafGroupsDataAsync(CatalogGroup category)
        {
            // Themes are the category's own leaf groups. Tickets are the leaf groups of its child
            // groups.
            foreach (var themeStableId in category.ChildLeafGroups!)
            {
                InitializeThemeData(category, themeStableId);
            }

            var ticketSectionList = (await m_groupReadOnlyRepository
                .GetListByStableIdListAsync(category.ChildGroups!)
                .ConfigureAwait(false))
                .Where(group => group.ChildLeafGroups != null);
            var ticketList = ticketSectionList.SelectMany(group => group.ChildLeafGroups!).ToArray();

            // Tickets are processed one after another, with one repository call per ticket.
            foreach (var ticketStableId in ticketList)
            {
                await InitializeTicketDataAsync(category, ticketStableId)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Инициализация внутренних справочников, связанных с темами
        /// </summary>
        /// <param name="category">Конкретная категория</param>
        /// <param name="themeStableId">Стабильный идентификатор темы</param>
        private void InitializeThemeData(CatalogGroup category, Guid themeStableId)
        {
            // A theme shared by several categories is stored once. m_categoryInLeafGroup
            // accumulates every category that contains it.
            m_themeStableIdList.Add(themeStableId);
            if (!m_categoryInLeafGroup.ContainsKey(themeStableId))
            {
                m_categoryInLeafGroup[themeStableId] = new HashSet<Guid>();
            }

            m_categoryInLeafGroup[themeStableId].Add(category.Id);
        }

        /// <summary>
        /// Инициализация внутренних справочников, связанных с тикетами
        /// </summary>
        /// <param name="category">Конкретная категория</param>
        /// <param name="ticketStableId">Стабильный идентификатор тикета</param>
        private async Task InitializeTicketDataAsync(CatalogGroup category, Guid ticketStableId)
        {
            // A ticket reached from several categories collects all of them in one set.
            if (!m_categoryInLeafGroup.ContainsKey(ticketStableId))
            {
                m_categoryInLeafGroup[ticketStableId] = new HashSet<Guid>();
            }

            m_categoryInLeafGroup[ticketStableId].Add(category.Id);

            var groups = await m_leafGroupReadOnlyRepository
                .GetListByStableIdListAsync(new[] { ticketStableId })
                .ConfigureAwait(false);
            // The ticket is fetched by its single stable id, and only the first returned element
            // is read.
            var idList = groups[0]
                .QuestionList;

            // The entry is created even when the ticket has no questions, so the lookup in
            // GetQuestionListByThemeAsync finds an empty set for the category.
            if (!m_questionStableIdListInCategory.ContainsKey(category.Id))
            {
                m_questionStableIdListInCategory[category.Id] = new HashSet<Guid>();
            }
            if (idList != null)
            {
                foreach (var id in idList)
                {
                    m_questionStableIdListInCategory[category.Id].Add(id);
                }
            }
        }
    }
}
