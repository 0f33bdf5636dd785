/*
 * Builds TicketDetails, a list of GimsBlockContract entries, for a ticket. From GIMS test settings
 * it collects the selected groups, pairs each by position with a leaf group and a user ticket, and
 * names each block. From testing blocks it maps each block with AutoMapper and then replaces its
 * name. Block names come from the catalogizer as the section name, a slash, then the subsection
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.TestGenerator;
using SharedNetExam;

namespace Dorleria.NetExam.Service
{
	/// <inheritdoc />
	public class GimsTicketDetailsService : ITicketDetailsService
	{
		/// <summary>
		///     <see cref="IGimsCatalogizer" />
		/// </summary>
		private readonly IGimsCatalogizer _gimsCatalogizer;

		/// <summary>
		///     Конструктор
		/// </summary>
		/// <param name="gimsCatalogizer">Интерфейс каталогизации БД ГИМС</param>
		public GimsTicketDetailsService(IGimsCatalogizer gimsCatalogizer)
		{
			_gimsCatalogizer = gimsCatalogizer;
		}

		/// <inheritdoc />
		public TicketDetails GetTicketDetails(TestSettingsBase testSettings)
		{
			var settingsModel = testSettings as GimsTestSettings;
			Catel.Argument.IsNotNull(() => settingsModel);
			if (settingsModel == null)
			{
				return null;
			}

			// Добавление раздела и подраздела
			var blockList = new List<GimsBlockContract>();
			var groupTestList = new List<RalveVex.SharedDTO.Group>();

			// Theme-block tests use exactly the two single selections; other test types use every
			// selected ship type, then every selected region, in that order.
			if (testSettings.SelectedTestingType.Type == ETestTypes.ThemeBloks)
			{
				// Тесты ГИМС по двум разделам
				groupTestList = new List<RalveVex.SharedDTO.Group>
				{
					settingsModel.SelectedShipType,
					settingsModel.SelectedShipRegion
				};
			}
			else
			{
				groupTestList.AddRange(settingsModel.SelectedShipTypes);
				groupTestList.AddRange(settingsModel.SelectedShipRegions);
			}

			// These lists are matched by position: index 0 pairs with the type test and the user
			// ticket, index 1 with the region test, and any later index gets null from
			// ElementAtOrDefault.
			var leafGroupList = new List<RalveVex.SharedDTO.LeafGroup>
			{
				settingsModel.SelectedShipTypeTest,
				settingsModel.SelectedShipRegionTest
			};
			var gimsUserTicketList = new List<global::NetExam.DataAccess.DB.Data.GimsUserTicket>
			{
				settingsModel.SelectedUserTicket
			};

			// Выбранные пользователем подразделы и темы (либо из разных разделов, если ГИМС, либо из одного раздела для остальных тестов)
			for (var index = 0; index < groupTestList.Count; index++)
			{
				var subsectionGroup = groupTestList[index];
				// Unset groups are skipped, but the index still advances, so the pairing stays
				// positional.
				if (subsectionGroup == null || subsectionGroup.StableId == Guid.Empty)
				{
					continue;
				}
				var testLeafGroup = leafGroupList.ElementAtOrDefault(index);
				var gimsUserTicket = gimsUserTicketList.ElementAtOrDefault(index);

				// The theme name takes priority over the user ticket name; SubsectionNameList is a
				// lazy query that runs when enumerated, and it is null when there is no user
				// ticket.
				blockList.Add(new GimsBlockContract
				{
					Name = GetBlockName(subsectionGroup.StableId),
					TestName = GetTestName(testLeafGroup) ?? gimsUserTicket?.Name,
					SubsectionNameList = gimsUserTicket?.SubsectionIdList.Select(_gimsCatalogizer.GetSubsectionById).Select(group => GetBlockName(group.StableId))
				});
			}

			var ticket = new TicketDetails
			{
				BlockList = blockList
			};

			return ticket;
		}

		/// <inheritdoc />
		public TicketDetails GetTicketDetails(IList<TestingBlock> testingBlockList)
		{
			var blockList =
				(from block in testingBlockList
					 let item = AutoMapper.Mapper.Map<GimsBlockContract>(block)
					 select item).ToList();
			foreach (var block in blockList)
			{
				// The mapped name is overwritten using the subsection id.
				block.Name = GetBlockName(block.SubsectionId);
			}

			return new TicketDetails
			{
				BlockList = blockList
			};
		}

		/// <summary>
		///     Получить полное имя блока по идентификатору подраздела
		/// </summary>
		/// <param name="subsectionGroupId">
		///     Идентификатор подраздела
		/// </param>
		/// <returns>Полное имя блока</returns>
		private string GetBlockName(Guid subsectionGroupId)
		{
			// The owning section is the first one whose ChildGroups contains the id; if there is
			// none, or its name is empty, the block name is empty.
			var section = _gimsCatalogizer.GetSections().FirstOrDefault(s => s.ChildGroups.Contains(subsectionGroupId));
			var sectionName = section?.Name;
			if (string.IsNullOrEmpty(sectionName))
			{
				return "";
			}

			var subsection = _gimsCatalogizer.GetSubsectionById(subsectionGroupId);
			var subsectionName = subsection.Name;

			// For example, section "A" with subsection "B" gives "A/B".
			return $"{sectionName}/{subsectionName}";
		}

		/// <summary>
		///     Получить имя теста
		/// </summary>
		/// <param name="testLeafGroup">Лист группы с тестом</param>
		/// <returns>Имя теста</returns>
		private string GetTestName(RalveVex.SharedDTO.LeafGroup testLeafGroup)
		{
			// A null leaf group or an unknown theme gives null, so the caller can fall back.
			var theme = testLeafGroup == null ? null : _gimsCatalogizer.GetThemeById(testLeafGroup.StableId);
			return theme == null ? null : theme.Name;
		}

		private string GetTestName(RalveVex.SharedDTO.UserTicket userTicket, RalveVex.SharedDTO.Group subsectionGroup)
		{
			return userTicket == null ? null : $"{subsectionGroup.Name}. {userTicket.Name}";
		}
	}
}
