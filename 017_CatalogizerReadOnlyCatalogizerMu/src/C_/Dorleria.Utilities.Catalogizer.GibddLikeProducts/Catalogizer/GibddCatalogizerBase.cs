/*
 * Extends the read-only GIBDD-like catalog with write operations. On startup it builds or loads a
 * fixed group tree; afterwards it adds, replaces and reorders themes, tickets, questions and image
 * records through the repositories. InitializeCatalogAsync must run before any other member,
 * because it fills m_themesGroup and the category-pack-to-tickets-group map that the theme and
 * ticket methods read. Themes and tickets are stored as leaf groups and linked into parent groups
 * by StableId, while Id names one stored revision. Replacing a record adds a new revision that
 * keeps the old StableId and marks the old one with ReplacedById.
 */
using Dorleria.Catalogizer.Repositories;
using Dorleria.Utilities.Catalogizer.Data.Extensions;
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using Dorleria.Utilities.Catalogizer.Data;
using Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer.ReadOnlyCatalogizer.Gibdd;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;

namespace Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer
{
	public abstract class GibddCatalogizerBase : GibddReadOnlyCatalogizerBase, IGibddLikeCatalogizer
	{
		private readonly ICatalogRepository<CatalogGroup> m_groupsRepository;
		private readonly ICatalogRepository<CatalogLeafGroup> m_leafGroupsRepository;
		private readonly ICatalogRepository<CatalogQuestion> m_questionsRepository;
		private readonly ICatalogRepository<CatalogImageInfo> m_imageInfosRepository;
		private readonly string m_rootGroupName;
		/// <summary>
		/// Names of the category-pack groups, looked up by name; AddThemeAsync links each new theme
		/// into every one of these packs that exists.
		/// </summary>
		private readonly IReadOnlyList<string> m_knownCategoryPacksNames;
		/// <summary>
		/// Keyed by the pack's Id, not its StableId, and filled only during initialization; ticket
		/// methods index it directly, so an unknown pack id throws KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<Guid, CatalogGroup> m_categoryPackIdToTicketsGroupMap = new Dictionary<Guid, CatalogGroup>();

		/// <summary>
		/// Cached themes group, assigned at the end of initialization; the theme methods edit and
		/// save this same instance.
		/// </summary>
		private CatalogGroup m_themesGroup;

		private const string CategoryPacksGroupName = "Категории";
		private const string ThemesGroupName = "Темы";
		private const string TicketsGroupName = "Билеты";

		/// <summary>
		/// Keeps its own references to the repositories and names as well as handing them to the
		/// base class, which uses them for reading.
		/// </summary>
		protected GibddCatalogizerBase(ICatalogRepository<CatalogGroup> groupsRepository, ICatalogRepository<CatalogLeafGroup> leafGroupsRepository, ICatalogRepository<CatalogQuestion> questionsRepository, ICatalogRepository<CatalogImageInfo> imageInfosRepository, string rootGroupName, IReadOnlyList<string> knownCategoryPacksNames) 
			: base(groupsRepository, leafGroupsRepository, questionsRepository, imageInfosRepository, rootGroupName)
		{
			m_groupsRepository = groupsRepository;
			m_leafGroupsRepository = leafGroupsRepository;
			m_questionsRepository = questionsRepository;
			m_imageInfosRepository = imageInfosRepository;
			m_knownCategoryPacksNames = knownCategoryPacksNames;
			m_rootGroupName = rootGroupName;
		}

		public async Task AddThemeAsync(Theme theme, Guid? replaceFor = null)
		{
			// With replaceFor set, the new leaf group inherits the old one's StableId, so the
			// check below finds it already linked and no parent group is touched.
			var group = await AddLeafGroupAsync(theme.ToLeafGroup(), replaceFor).ConfigureAwait(false);
			// Проверка перестраховочная
			if (!(m_themesGroup.ChildLeafGroups?.Contains(group.StableId) ?? false))
			{
				// A fresh theme is also listed under every known category pack found in the
				// repository; packs that are not stored are skipped.
				foreach (var knownCategoryPackName in m_knownCategoryPacksNames)
				{
					var categoryPack = (await m_groupsRepository.GetListAsync(knownCategoryPackName).ConfigureAwait(false)).FirstOrDefault();
					if (categoryPack?.ChildLeafGroups == null || !categoryPack.ChildLeafGroups.Contains(group.StableId))
					{
						categoryPack?.ChildLeafGroups?.Add(group.StableId);
						if (categoryPack != null) await m_groupsRepository.UpdateAsync(categoryPack).ConfigureAwait(false);
					}
				}
				m_themesGroup.ChildLeafGroups?.Add(group.StableId);
				await m_groupsRepository.UpdateAsync(m_themesGroup).ConfigureAwait(false);
			}
		}

		public async Task AddTicketAsync(Ticket ticket, Guid categoryPackId, Guid? replaceFor = null)
		{
			var group = await AddLeafGroupAsync(ticket.ToLeafGroup(), replaceFor).ConfigureAwait(false);
			// Tickets are linked only into the tickets group of the given pack, never into the
			// pack itself.
			var ticketsGroup = m_categoryPackIdToTicketsGroupMap[categoryPackId];
			// Проверка перестраховочная
			if (!(ticketsGroup.ChildLeafGroups?.Contains(group.StableId) ?? false))
			{
				ticketsGroup.ChildLeafGroups?.Add(group.StableId);
				await m_groupsRepository.UpdateAsync(ticketsGroup).ConfigureAwait(false);
			}
		}

		public async Task AddQuestionAsync(Question question, Guid? replaceFor)
		{
			var convertedQuestion = question.ToQuestion();
			convertedQuestion.ChangingDate = DateTime.Now;
			// The new question is saved before the old one is looked up, so it stays stored even
			// when replaceFor names no existing question.
			await m_questionsRepository.AddAsync(convertedQuestion).ConfigureAwait(false);
			if (replaceFor != null)
			{
				var oldQuestion = await m_questionsRepository.GetByIdAsync(replaceFor.Value).ConfigureAwait(false);
				if (oldQuestion == null) return;
				// Unlike leaf groups, a replacing question does not take over the old StableId
				// here; only the old record is pointed at the new Id.
				oldQuestion.ReplacedById = convertedQuestion.Id;
				await m_questionsRepository.UpdateAsync(oldQuestion).ConfigureAwait(false);
			}
		}

		public async Task UpdateThemeAsync(Theme theme)
		{
			// Looks up the stored revision by theme.Id and changes nothing if there is none. The
			// parent link is swapped from the stored StableId to the theme's, and the rebuilt leaf
			// group is given the stored question list, so editing a theme's details leaves its
			// questions as they were.
			var leafGroup = await m_leafGroupsRepository.GetByIdAsync(theme.Id).ConfigureAwait(false);
			if (leafGroup == null) return;
			m_themesGroup.ChildLeafGroups?.Replace(leafGroup.StableId, theme.StableId);
			var newLeafGroup = theme.ToLeafGroup();
			newLeafGroup.ChangingDate = DateTime.Now;
			newLeafGroup.QuestionList = leafGroup.QuestionList;
			await m_leafGroupsRepository.UpdateAsync(newLeafGroup).ConfigureAwait(false);
			await m_groupsRepository.UpdateAsync(m_themesGroup).ConfigureAwait(false);
		}

		public async Task UpdateTicketAsync(Ticket ticket, Guid categoryPackId)
		{
			var test = await m_leafGroupsRepository.GetByIdAsync(ticket.Id).ConfigureAwait(false);
			if (test == null) return;
			var ticketsGroup = m_categoryPackIdToTicketsGroupMap[categoryPackId];
			ticketsGroup.ChildLeafGroups?.Replace(test.StableId, ticket.StableId);
			// Ticket is a record, so it is copied with a new ChangingDate before conversion
			// instead of setting the date on the leaf group.
			var newTicket = ticket with { ChangingDate = DateTime.Now };
			var newTestGroup = newTicket.ToLeafGroup();
			newTestGroup.QuestionList = test.QuestionList;
			await m_leafGroupsRepository.UpdateAsync(newTestGroup).ConfigureAwait(false);
			await m_groupsRepository.UpdateAsync(ticketsGroup).ConfigureAwait(false);
		}

		public async Task UpdateQuestionsForTestAsync(Guid testId, IReadOnlyList<Question> questionsList)
		{
			var test = await m_leafGroupsRepository.GetByIdAsync(testId).ConfigureAwait(false);
			if (test == null) return;
			// Replaces the whole list with the given questions' StableIds in the given order; an
			// empty list clears it.
			test.QuestionList = questionsList.Select(it => it.StableId).ToList();
			await m_leafGroupsRepository.UpdateAsync(test).ConfigureAwait(false);
		}

		public async Task UpdateQuestionAsync(Question question)
		{
			var newQuestion = question with { ChangingDate = DateTime.Now };
			var newQuestions = newQuestion.ToQuestion();
			await m_questionsRepository.UpdateAsync(newQuestions).ConfigureAwait(false);
		}

		public async Task UpdateThemesOrderAsync(IReadOnlyList<Theme> themesList)
		{
			// The given order becomes the full child list: a theme missing from themesList is
			// unlinked from the themes group, though its leaf group stays stored.
			m_themesGroup.ChildLeafGroups = themesList.Select(it => it.StableId).ToList();
			await m_groupsRepository.UpdateAsync(m_themesGroup).ConfigureAwait(false);
		}
		public async Task UpdateTicketsOrderAsync(IReadOnlyList<Ticket> ticketsList, Guid categoryPackId)
		{
			var ticketsGroup = m_categoryPackIdToTicketsGroupMap[categoryPackId];
			// Same rule as for themes: the list given becomes the pack's complete tickets list.
			ticketsGroup.ChildLeafGroups = ticketsList.Select(it => it.StableId).ToList();
			await m_groupsRepository.UpdateAsync(ticketsGroup).ConfigureAwait(false);
		}

		public async Task AddImageInfoRangeAsync(IReadOnlyList<ImageInfo> infos)
		{
			// Each ImageInfo is converted and the batch is sent in one call; the update and remove
			// variants return the repository task without awaiting it.
			await m_imageInfosRepository.AddRangeAsync(infos.Select(info => info.ConvertToCatalogImageInfo()).ToArray()).ConfigureAwait(false);
		}

		public Task UpdateImageInfoRangeAsync(IReadOnlyList<ImageInfo> infos)
		{
			return m_imageInfosRepository.UpdateRangeAsync(infos.Select(info => info.ConvertToCatalogImageInfo()).ToArray());
		}

		public Task RemoveImageInfoRangeAsync(IReadOnlyList<Guid> idList)
		{
			return m_imageInfosRepository.RemoveRangeAsync(idList);
		}

		protected override async Task InitializeCatalogAsync()
		{
			// Группа-корень
			var rootGroup = (await m_groupsRepository.GetListAsync(m_rootGroupName).ConfigureAwait(false)).FirstOrDefault();
			// New groups are queued as deferred adds and run only after the whole tree is wired.
			// Each captured group is therefore stored with the child lists it has at that point;
			// for example, a new root gets exactly the packs and themes ids set below.
			var initializationTasks = new List<Func<Task>>();
			if (rootGroup == null)
			{
				rootGroup = new CatalogGroup
				{
					Id = Guid.NewGuid(),
					Name = m_rootGroupName,
					Description = $"Каталог для продукта '{m_rootGroupName}'",
					StableId = Guid.NewGuid(),
					ChildGroups = new List<Guid>(),
					ChangingDate = DateTime.Now
				};
				initializationTasks.Add(() => m_groupsRepository.AddAsync(rootGroup));
			}
			var categoryPacksGroup = (await m_groupsRepository.GetListAsync(CategoryPacksGroupName).ConfigureAwait(false)).FirstOrDefault();
			if (categoryPacksGroup == null)
			{
				categoryPacksGroup = new CatalogGroup
				{
					Id = Guid.NewGuid(),
					Name = CategoryPacksGroupName,
					Description = CategoryPacksGroupName,
					StableId = rootGroup.ChildGroups?.FirstOrDefault() == Guid.Empty ? Guid.NewGuid() : rootGroup.ChildGroups![0],
					ChildGroups = new List<Guid>(),
					ChildLeafGroups = new List<Guid>(),
					ChangingDate = DateTime.Now
				};
				if (!rootGroup.ChildGroups!.Contains(categoryPacksGroup.StableId))
				{
					rootGroup.ChildGroups.Add(categoryPacksGroup.StableId);
				}
				initializationTasks.Add(() => m_groupsRepository.AddAsync(categoryPacksGroup));
			}

			var categoryPackGroupsList = new List<CatalogGroup>();
			// All tickets groups share one name, so they are fetched once and told apart by
			// description, which is a fixed prefix plus the pack name.
			var ticketsGroupsList = await m_groupsRepository.GetListAsync(TicketsGroupName).ConfigureAwait(false);
			foreach (var categoryPackName in m_knownCategoryPacksNames)
			{
				var categoryPack = (await m_groupsRepository.GetListAsync(categoryPackName).ConfigureAwait(false)).FirstOrDefault();
				if (categoryPack == null)
				{
					categoryPack = new CatalogGroup
					{
						Id = Guid.NewGuid(),
						Name = categoryPackName,
						Description = $"Каталог для категории {categoryPackName}",
						StableId = Guid.NewGuid(),
						ChildGroups = new List<Guid>(),
						ChildLeafGroups = new List<Guid>(),
						ChangingDate = DateTime.Now
					};
					initializationTasks.Add(() => m_groupsRepository.AddAsync(categoryPack));
				}
				categoryPackGroupsList.Add(categoryPack);

				var ticketsDescription = "Билеты категории " + categoryPackName;
				var ticketsGroup = ticketsGroupsList!.FirstOrDefault(it => it.Description == ticketsDescription);
				if (ticketsGroup == null)
				{
					ticketsGroup = new CatalogGroup
					{
						Id = Guid.NewGuid(),
						Name = TicketsGroupName,
						Description = ticketsDescription,
						StableId = categoryPack.ChildGroups?.FirstOrDefault() == Guid.Empty ? Guid.NewGuid() : categoryPack.ChildGroups![0],
						ChildGroups = new List<Guid>(),
						ChildLeafGroups = new List<Guid>(),
						ChangingDate = DateTime.Now
					};
					if (!categoryPack.ChildGroups!.Contains(ticketsGroup.StableId))
					{
						categoryPack.ChildGroups.Add(ticketsGroup.StableId);
					}
					initializationTasks.Add(() => m_groupsRepository.AddAsync(ticketsGroup));
				}
				// Recorded for existing and new packs alike, so each known pack name yields one
				// map entry.
				m_categoryPackIdToTicketsGroupMap[categoryPack.Id] = ticketsGroup;
			}
			// The category-packs group's children are rebuilt in m_knownCategoryPacksNames order,
			// dropping any other pack links it had.
			categoryPacksGroup.ChildGroups = categoryPackGroupsList.Select(it => it.StableId).ToList();

			var themesGroup = (await m_groupsRepository.GetListAsync(ThemesGroupName).ConfigureAwait(false)).FirstOrDefault();
			if (themesGroup == null)
			{
				themesGroup = new CatalogGroup
				{
					Id = Guid.NewGuid(),
					Name = ThemesGroupName,
					Description = ThemesGroupName,
					StableId = Guid.NewGuid(),
					ChildGroups = new List<Guid>(),
					ChildLeafGroups = new List<Guid>(),
					ChangingDate = DateTime.Now
				};
				initializationTasks.Add(() => m_groupsRepository.AddAsync(themesGroup));
			}

			// The root always ends with exactly two children, category packs first, then themes.
			rootGroup.ChildGroups = new List<Guid> { categoryPacksGroup.StableId, themesGroup.StableId };

			foreach (var task in initializationTasks)
			{
				await task().ConfigureAwait(false);
			}

			// Set only after the queued adds finish; base initialization runs last, once the tree
			// exists in the repository.
			m_themesGroup = themesGroup;

			await base.InitializeCatalogAsync().ConfigureAwait(false);
		}

		private async Task<CatalogLeafGroup> AddLeafGroupAsync(CatalogLeafGroup test, Guid? replaceFor)
		{
			// Zero ids are filled in, so callers may pass a leaf group without ids.
			if (test.Id == default)
			{
				test.Id = Guid.NewGuid();
			}
			if (test.StableId == default)
			{
				test.StableId = Guid.NewGuid();
			}
			if (replaceFor != null)
			{
				// Обновляем !!! прицрепляем внутренний id к такому же, а старый запись помечаем как замененный
				var testToReplace = await m_leafGroupsRepository.GetByIdAsync(replaceFor!.Value).ConfigureAwait(false);
				if (testToReplace != null)
				{
					test.StableId = testToReplace!.StableId;
					testToReplace.ReplacedById = test.Id;
					await m_leafGroupsRepository.UpdateAsync(testToReplace).ConfigureAwait(false);
				}
			}
			await m_leafGroupsRepository.AddAsync(test).ConfigureAwait(false);
			return test;
		}
	}
}
