/*
 * Backs a test editor that files a user ticket under either a ship-type subsection or a region
 * subsection of a catalog, together with an optional topic. The constructor loads both subsection
 * lists from the catalog and puts a placeholder entry with an empty Guid at the head of each; that
 * entry stands for "none" in the rest of the class. The IsShipType flag decides which of the two
 * selections drives the Topics list, and any change to the flag or to either selection reloads the
 * topics. When a ticket is assigned, the flag, the two selections and the topic are set from its
 * ids. UpdateMappings writes the edited values back onto the ticket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catel.Collections;
using Catel.Data;
using Catel.IoC;
using Catel.Logging;
using Catel.MVVM;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Localization;
using NetExam.DataAccess.DB.Data;
using RalveVex.SharedDTO;
using NLog;

namespace Dorleria.NetExam.ViewModels
{
    public class GimsUserTicketProviderViewModel : EditorUserTicketProviderViewModelBase
    {
        private readonly IGimsCatalogizer m_gimsCatalogizer;
        private readonly IUserTicketDbService m_userTicketDbService;
        private readonly ILocalizationService m_localizationService;

        public GimsUserTicketProviderViewModel(
            IGimsCatalogizer gimsCatalogizer,
            IUserTicketDbService userTicketDbService,
            TestEditorControlModel testEditorControlModel,
            ILocalizationService localizationService)
            : base(testEditorControlModel)
        {
            m_gimsCatalogizer = gimsCatalogizer;
            m_userTicketDbService = userTicketDbService;
            m_localizationService = localizationService;

            // Finds the ship-type section by its name literal; OnPropertyChanged looks up the same
            // literal.
            var sectionShips = m_gimsCatalogizer.GetSection("Тип судна");

            // The placeholder must stay at index 0, because OnIsShipTypePropertyChanged and the
            // reset branch in OnPropertyChanged both pick the first entry as "no selection".
            var shipTypesList = new List<Group>
            {
                new Group
                {
                    Name = "Тип судна не выбран",
                    Description = "Отказаться от выбора",
                    Id = Guid.Empty,
                    StableId = Guid.Empty //Using as placeholder for "no selection"
                },
            };
            // Real subsections come after the placeholder, as children of the section's StableId.
            shipTypesList.AddRange(m_gimsCatalogizer.GetSubsections(sectionShips.StableId));
            ShipTypes = new FastObservableCollection<Group>(shipTypesList);

            // Same construction for regions, from the section named by this literal.
            var sectionRegions = m_gimsCatalogizer.GetSection("Район плавания");

            var shipsRegionList = new List<Group>
            {
                new Group
                {
                    Name = "Район плавания не выбран",
                    Description = "Отказаться от выбора",
                    Id = Guid.Empty,
                    StableId = Guid.Empty //Using as placeholder for "no selection"
                },
            };
            shipsRegionList.AddRange(m_gimsCatalogizer.GetSubsections(sectionRegions.StableId));
            ShipRegions = new FastObservableCollection<Group>(shipsRegionList);
        }

        public static readonly PropertyData NameProperty = RegisterProperty(nameof(Name), typeof(string));
        /// <summary>
        /// Mapped to the Name of TestEditorControlModel.
        /// </summary>
        [ViewModelToModel(nameof(TestEditorControlModel))]
        public string Name
        {
            get => GetValue<string>(NameProperty);
            set => SetValue(NameProperty, value);
        }

        public static readonly PropertyData UserTicketProperty = RegisterProperty(nameof(UserTicket), typeof(GimsUserTicket));
        /// <summary>
        /// Mapped from the model as well; OnPropertyChanged reacts when it is assigned.
        /// </summary>
        [ViewModelToModel(nameof(TestEditorControlModel))]
        public GimsUserTicket UserTicket
        {
            get => GetValue<GimsUserTicket>(UserTicketProperty);
            set => SetValue(UserTicketProperty, value);
        }

        public static readonly PropertyData ShipTypesProperty = RegisterProperty(nameof(ShipTypes), typeof(FastObservableCollection<Group>));
        public FastObservableCollection<Group> ShipTypes
        {
            get => GetValue<FastObservableCollection<Group>>(ShipTypesProperty);
            set => SetValue(ShipTypesProperty, value);
        }

        /// <summary>
        /// Each change reloads Topics through UpdateTopics.
        /// </summary>
        public static readonly PropertyData SelectedShipTypeProperty = RegisterProperty(nameof(SelectedShipType), typeof(Group), null, OnSelectedShipTypePropertyChanged);
        public Group SelectedShipType
        {
            get => GetValue<Group>(SelectedShipTypeProperty);
            set => SetValue(SelectedShipTypeProperty, value);
        }

        public static readonly PropertyData ShipRegionsProperty = RegisterProperty(nameof(ShipRegions), typeof(FastObservableCollection<Group>));
        public FastObservableCollection<Group> ShipRegions
        {
            get => GetValue<FastObservableCollection<Group>>(ShipRegionsProperty);
            set => SetValue(ShipRegionsProperty, value);
        }

        public static readonly PropertyData SelectedShipRegionProperty = RegisterProperty(nameof(SelectedShipRegion), typeof(Group), null, OnSelectedShipRegionPropertyChanged);
        public Group SelectedShipRegion
        {
            get => GetValue<Group>(SelectedShipRegionProperty);
            set => SetValue(SelectedShipRegionProperty, value);
        }

        /// <summary>
        /// Starts as an empty collection, so UpdateTopics can clear it or replace its contents
        /// without a null check.
        /// </summary>
        public static readonly PropertyData TopicsProperty = RegisterProperty(nameof(Topics), typeof(FastObservableCollection<LeafGroup>), () => new FastObservableCollection<LeafGroup>());
        public FastObservableCollection<LeafGroup> Topics
        {
            get => GetValue<FastObservableCollection<LeafGroup>>(TopicsProperty);
            set => SetValue(TopicsProperty, value);
        }

        /// <summary>
        /// Defaults to true, so ship type is the active selector until a ticket says otherwise.
        /// </summary>
        public static readonly PropertyData IsShipTypeProperty = RegisterProperty(nameof(IsShipType), typeof(bool), true, OnIsShipTypePropertyChanged);

        public bool IsShipType
        {
            get => GetValue<bool>(IsShipTypeProperty);
            set => SetValue(IsShipTypeProperty, value);
        }

        /// <summary>
        /// Reads only the selector the flag marks as active. Example: IsShipType is false and the
        /// region placeholder is selected, so current is Guid.Empty; Topics is cleared and
        /// SelectedTopic is set to null. A real region id instead loads that region's themes.
        /// </summary>
        private void UpdateTopics()
        {
            var current = IsShipType ? SelectedShipType?.StableId : SelectedShipRegion?.StableId;
            if (current == null || current == Guid.Empty)
            {
                Topics.Clear();
                // Raised by hand so bindings that watch the Topics property itself also refresh.
                RaisePropertyChanged(TopicsProperty.Name);
                SelectedTopic = null;
                return;
            }

            using (Topics.SuspendChangeNotifications())
            {
                Topics.ReplaceRange(m_gimsCatalogizer.GetThemes(current.Value));
                RaisePropertyChanged(TopicsProperty.Name);
            }
        }

        /// <summary>
        /// When a ticket is assigned, the steps must run in this order: the flag first, then the
        /// selections, whose callbacks refill Topics for the active selector, and only then the
        /// topic lookup in that refilled list.
        /// </summary>
        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.PropertyName == UserTicketProperty.Name)
            {
                var userTicket = e.NewValue as UserTicket;
                if (userTicket != null && userTicket.SubsectionId != Guid.Empty)
                {
                    var sectionShips = m_gimsCatalogizer.GetSection("Тип судна");
                    // The ticket's subsection belongs to ship types when it is a child of the
                    // ship-type section; otherwise it is treated as a region.
                    if (sectionShips != null && sectionShips.ChildGroups.Contains(userTicket.SubsectionId))
                    {
                        IsShipType = true;
                    }
                    else
                    {
                        IsShipType = false;
                    }

                    // Both lists are searched, and an entry is selected only where the id is
                    // found, so the other selection keeps its current value.
                    var selectedShipType = ShipTypes.FirstOrDefault(s => s.StableId == userTicket.SubsectionId);
                    if (selectedShipType != null)
                    {
                        SelectedShipType = selectedShipType;
                    }

                    var selectedShipRegion = ShipRegions.FirstOrDefault(s => s.StableId == userTicket.SubsectionId);
                    if (selectedShipRegion != null)
                    {
                        SelectedShipRegion = selectedShipRegion;
                    }

                    if (userTicket.TopicId != null)
                    {
                        SelectedTopic = Topics.FirstOrDefault(t => t.StableId == userTicket.TopicId);
                    }
                }
                else
                {
                    // A ticket that is null or has no subsection resets both selectors to their
                    // first entry, the placeholder.
                    SelectedShipRegion = ShipRegions?.FirstOrDefault();
                    SelectedShipType = ShipTypes?.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Without a localization service no validation happens at all. Otherwise up to three
        /// errors can be added: an empty trimmed name, a name already used by a ticket with a
        /// different Id, and neither selector set.
        /// </summary>
        protected override void ValidateFields(List<IFieldValidationResult> validationResults)
        {
            if (m_localizationService is null)
            {
                return;
            }

            var testName = Name.SafeTrim();

            if (string.IsNullOrEmpty(testName))
            {
                validationResults.Add(FieldValidationResult.CreateError(NameProperty, m_localizationService.GetValueOrDefault("GimsUserTicketProviderViewModel.EnterTestName", "Введите название теста.")));
            }

            // Looks the ticket up by the trimmed name, so names that differ only in surrounding
            // spaces count as the same.
            var existingTicket = m_userTicketDbService.GetTicketByName(testName);

            if (existingTicket != null && existingTicket.Id != UserTicket?.Id)
            {
                validationResults.Add(FieldValidationResult.CreateError(NameProperty, m_localizationService.GetValueOrDefault("GimsUserTicketProviderViewModel.TestNameAlreadyExists", "Тест с таким именем уже существует.")));
            }

            if (SelectedShipRegion == null && SelectedShipType == null)
            {
                validationResults.Add(FieldValidationResult.CreateError(SelectedShipTypeProperty, m_localizationService.GetValueOrDefault("GimsUserTicketProviderViewModel.SelectSubsectionName", "Выберите тип судна или район плавания.")));
            }
        }

        public override IEnumerable<Question> GetQuestionsList(List<Guid> leafGroupQuestionList)
        {
            return m_gimsCatalogizer.GetQuestionsByIdList(leafGroupQuestionList);
        }

        /// <summary>
        /// Writes the trimmed name and the topic id onto the ticket (null when no topic is chosen).
        /// The subsection list is worked out from the questions currently in the editor rather than
        /// from the two selectors.
        /// </summary>
        public override void UpdateMappings()
        {
            base.UpdateMappings();
            UserTicket.Name = Name.SafeTrim();
            UserTicket.TopicId = SelectedTopic?.StableId;
            UserTicket.SubsectionIdList = m_gimsCatalogizer.GetSubsectionsByQuestionIdList(
                TestEditorControlModel.QuestionsCollection.Select(q => q.Id).ToList()).Select(subsection => subsection.StableId).ToList();
        }

        private static void OnSelectedShipTypePropertyChanged(object sender, AdvancedPropertyChangedEventArgs args)
        {
            var viewModel = sender as GimsUserTicketProviderViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.UpdateTopics();
        }

        private static void OnSelectedShipRegionPropertyChanged(object sender, AdvancedPropertyChangedEventArgs args)
        {
            var viewModel = sender as GimsUserTicketProviderViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.UpdateTopics();
        }

        /// <summary>
        /// On switching to a selector that has nothing chosen, selects its placeholder at index 0,
        /// then reloads Topics in every case so they follow the newly active selector.
        /// </summary>
        private static void OnIsShipTypePropertyChanged(object sender, AdvancedPropertyChangedEventArgs args)
        {
            var viewModel = sender as GimsUserTicketProviderViewModel;
            if (viewModel == null)
            {
                return;
            }

            if ((bool)args.NewValue && viewModel.SelectedShipType == null)
            {
                viewModel.SelectedShipType = viewModel.ShipTypes[0];
            }
            else if (!(bool)args.NewValue && viewModel.SelectedShipRegion == null)
            {
                viewModel.SelectedShipRegion = viewModel.ShipRegions[0];
            }

            viewModel.UpdateTopics();
        }
    }
}
