/*
 * Implements catalog writes for one section on top of the read-only multi-database base. Each
 * public method first asks a repository proxy for the repository serving the given section, then
 * maps the incoming model to its catalog record and stores it. Tickets are stored as leaf groups
 * whose stable ids are listed in the section group's child list, so adding or replacing a ticket
 * touches both repositories. Questions are referenced from a leaf group by stable id, and
 * replacement links the old record to the new one through ReplacedById.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using Dorleria.Catalogizer.Repositories;
using Dorleria.Utilities.Catalogizer.Data;
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using Dorleria.Utilities.Catalogizer.Data.Extensions;
using Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer.MultiDatabaseReadOnlyCatalogizer;
using Dorleria.Utilities.Catalogizer.SelfPropelled.Repository;

namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer
{
	public abstract class SelfPropelledCatalogizerBase : SelfPropelledMultiDatabaseReadOnlyCatalogizerBase, ISelfPropelledCatalogizer
	{
		/// <summary>
		/// The constructor passes these same four proxies to the base and keeps them here so the
		/// write methods can resolve per-section repositories.
		/// </summary>
		private readonly ICatalogRepositoryProxy<CatalogGroup> m_groupRepository;
		private readonly ICatalogRepositoryProxy<CatalogLeafGroup> m_leafGroupRepository;
		private readonly ICatalogRepositoryProxy<CatalogQuestion> m_questionRepository;
		private readonly ICatalogRepositoryProxy<CatalogImageInfo> m_imageInfoRepository;

		protected SelfPropelledCatalogizerBase(
			ICatalogRepositoryProxy<CatalogGroup> groupRepository,
			ICatalogRepositoryProxy<CatalogLeafGroup> leafGroupRepository,
			ICatalogRepositoryProxy<CatalogQuestion> questionRepository,
			ICatalogRepositoryProxy<CatalogImageInfo> imageInfoRepository) : base(groupRepository, leafGroupRepository, questionRepository, imageInfoRepository)
		{
			m_groupRepository = groupRepository;
			m_leafGroupRepository = leafGroupRepository;
			m_questionRepository = questionRepository;
			m_imageInfoRepository = imageInfoRepository;
		}

		#region AddTicketAsync

		/// <summary>
		/// Stores the ticket as a new leaf group and appends its stable id to the section's child
		/// list unless it is already there. When replaceFor names a stored leaf group, the new
		/// record inherits that group's stable id, so the section already lists it and the method
		/// returns early. If the section is not found, the leaf group is still added but no section
		/// is updated.
		/// </summary>
		public async Task AddTicketAsync(Guid sectionId, Ticket ticket, Guid? replaceFor = null)
		{
			var leafGroupsRepository = m_leafGroupRepository.GetRepositoryBySectionStableId(sectionId);
			var group = await AddLeafGroupAsync(leafGroupsRepository, ticket.ToLeafGroup(), replaceFor).ConfigureAwait(false);

			var groupRepository = m_groupRepository.GetRepositoryBySectionStableId(sectionId);
			var section = await groupRepository.GetByStableIdAsync(sectionId).ConfigureAwait(false);
			if (section?.ChildLeafGroups?.Contains(group.StableId) ?? false)
			{
				return;
			}

			section?.ChildLeafGroups?.Add(group.StableId);
			if (section != null)
				await groupRepository.UpdateAsync(section).ConfigureAwait(false);
		}

		#endregion
		#region UpdateTicketAsync

		public async Task UpdateTicketAsync(Guid sectionId, Ticket ticket)
		{
			var leafGroupRepository = m_leafGroupRepository.GetRepositoryBySectionStableId(sectionId);

			// Looked up by record Id, not stable id; an unknown Id makes the whole update a silent
			// no-op.
			var oldTest = await leafGroupRepository.GetByIdAsync(ticket.Id).ConfigureAwait(false);
			if (oldTest == null)
				return;

			var groupsRepository = m_groupRepository.GetRepositoryBySectionStableId(sectionId);

			var section = await groupsRepository.GetByStableIdAsync(sectionId).ConfigureAwait(false) ?? throw new InvalidOperationException($"Не найден раздел: {sectionId}");

			var childLeafGroups = section.ChildLeafGroups;
			// Swaps the old stable id for the ticket's in place, keeping the ticket's position in
			// the section order.
			childLeafGroups?.Replace(oldTest.StableId, ticket.StableId);

			var modificatedTicket = ticket with { ChangingDate = DateTime.Now };

			var leafGroup = modificatedTicket.ToLeafGroup();
			// Question membership is carried over from the stored leaf group, so this method
			// leaves the ticket's questions as stored; that list is rewritten by
			// UpdateQuestionsForTicketAsync.
			leafGroup.QuestionList = oldTest.QuestionList;

			await leafGroupRepository.UpdateAsync(leafGroup).ConfigureAwait(false);
			await groupsRepository.UpdateAsync(section).ConfigureAwait(false);
		}

		#endregion
		#region UpdateTicketsOrderAsync

		public async Task UpdateTicketsOrderAsync(Guid sectionId, IReadOnlyList<Ticket> ticketsList)
		{
			var groupRepository = m_groupRepository.GetRepositoryBySectionStableId(sectionId);
			var section = await groupRepository.GetByStableIdAsync(sectionId).ConfigureAwait(false) ?? throw new InvalidOperationException($"Не найден раздел: {sectionId}");

			// The given list becomes the whole child list in its order: tickets left out are
			// dropped from the section, and an empty list clears it.
			section.ChildLeafGroups = ticketsList.Select(it => it.StableId).ToList();
			await groupRepository.UpdateAsync(section).ConfigureAwait(false);
		}

		#endregion
		#region AddQuestionAsync

		/// <summary>
		/// Adds the question stamped with the current time, then, if replaceFor names a stored
		/// question, points that question's ReplacedById at the new Id. Unlike ticket replacement,
		/// the new question's stable id is not taken from the replaced one.
		/// </summary>
		public async Task AddQuestionAsync(Guid sectionId, Question question, Guid? replaceFor)
		{
			var questionsRepository = m_questionRepository.GetRepositoryBySectionStableId(sectionId);
			var convertedQuestion = question.ToQuestion();
			convertedQuestion.ChangingDate = DateTime.Now;
			await questionsRepository.AddAsync(convertedQuestion).ConfigureAwait(false);

			if (!replaceFor.HasValue)
			{
				return;
			}

			var replaceForQuestion = await questionsRepository.GetByIdAsync(replaceFor.Value);
			if (replaceForQuestion == null)
			{
				return;
			}

			replaceForQuestion.ReplacedById = convertedQuestion.Id;

			await questionsRepository.UpdateAsync(replaceForQuestion).ConfigureAwait(false);
		}

		#endregion

		#region UpdateQuestionsForTicketAsync

		public async Task UpdateQuestionsForTicketAsync(Guid sectionId, Guid testId, IReadOnlyList<Question> questionsList)
		{
			var leafGroupRepository = m_leafGroupRepository.GetRepositoryBySectionStableId(sectionId);
			var ticket = await leafGroupRepository.GetByIdAsync(testId).ConfigureAwait(false);

			if (ticket == null)
				return;

			// Stores question stable ids in the given order, replacing the previous list entirely.
			ticket.QuestionList = questionsList.Select(it => it.StableId).ToList();

			await leafGroupRepository.UpdateAsync(ticket).ConfigureAwait(false);
		}

		#endregion

		#region UpdateQuestionAsync

		public async Task UpdateQuestionAsync(Guid sectionId, Question question)
		{
			var questionsRepository = m_questionRepository.GetRepositoryBySectionStableId(sectionId);
			// The with-expression stamps a copy, leaving the caller's question unchanged.
			var modificatedQuestion = question with { ChangingDate = DateTime.Now };
			var convertedQuestion = modificatedQuestion.ToQuestion();
			await questionsRepository.UpdateAsync(convertedQuestion).ConfigureAwait(false);
		}

		#endregion

		#region AddImageInfoRangeAsync

		public async Task AddImageInfoRangeAsync(Guid sectionId, IReadOnlyList<ImageInfo> infos)
		{
			var imageInfosRepository = m_imageInfoRepository.GetRepositoryBySectionStableId(sectionId);
			var catalogImageInfos = infos.Select(info => info.ConvertToCatalogImageInfo()).ToArray();
			await imageInfosRepository.AddRangeAsync(catalogImageInfos).ConfigureAwait(false);
		}

		#endregion

		#region UpdateImageInfoRangeAsync

		/// <summary>
		/// Returns the repository task without awaiting, so a failure while resolving the
		/// repository or converting the infos is thrown at the call rather than carried by the
		/// returned task.
		/// </summary>
		public Task UpdateImageInfoRangeAsync(Guid sectionId, IReadOnlyList<ImageInfo> infos)
		{
			var imageInfosRepository = m_imageInfoRepository.GetRepositoryBySectionStableId(sectionId);
			var catalogImageInfos = infos.Select(info => info.ConvertToCatalogImageInfo()).ToArray();
			return imageInfosRepository.UpdateRangeAsync(catalogImageInfos);
		}

		#endregion

		#region RemoveImageInfoRangeAsync

		public Task RemoveImageInfoRangeAsync(Guid sectionId, IReadOnlyList<Guid> idList)
		{
			var imageInfosRepository = m_imageInfoRepository.GetRepositoryBySectionStableId(sectionId);
			return imageInfosRepository.RemoveRangeAsync(idList);
		}

		#endregion

		#region Other functions

		private async Task<CatalogLeafGroup> AddLeafGroupAsync(ICatalogRepository<CatalogLeafGroup> repository, CatalogLeafGroup leafGroup, Guid? replaceFor)
		{
			return await AddEntityAsync(repository, leafGroup, replaceFor).ConfigureAwait(false);
		}

		/// <summary>
		/// Fills an empty Id or StableId with a new Guid. When replacing, the new entity takes the
		/// old one's stable id and the old one records the new Id: old Id A with stable S and new
		/// Id B end as B with stable S and A.ReplacedById = B. The old record is updated before the
		/// new one is added.
		/// </summary>
		private async Task<TData> AddEntityAsync<TData>(ICatalogRepository<TData> repository, TData entity, Guid? replaceFor) where TData : VersioningObjectBase<TData>
		{
			if (entity.Id == Guid.Empty)
				entity.Id = Guid.NewGuid();
			if (entity.StableId == Guid.Empty)
				entity.StableId = Guid.NewGuid();

			if (replaceFor.HasValue)
			{
				var replaceForEntity = await repository.GetByIdAsync(replaceFor.Value).ConfigureAwait(false);
				if (replaceForEntity != null)
				{
					entity.StableId = replaceForEntity.StableId;
					replaceForEntity.ReplacedById = entity.Id;
					await repository.UpdateAsync(replaceForEntity).ConfigureAwait(false);
				}
			}

			await repository.AddAsync(entity).ConfigureAwait(false);
			return entity;
		}

		#endregion
	}
}
