/*
 * Builds the settings screen for one GIMS test run: the constructor loads ship-type and
 * sailing-region groups from the catalogizer and mirrors the user ticket collection of
 * UserTicketControlModel. Every property change then flows through OnPropertyChanged. In
 * individual testing mode it reloads theme lists for the selected group, pushes selected
 * subsection ids back to the ticket model, and recomputes question count, accepted errors and
 * timeout. It always refreshes CanStartTest. Field and business-rule validation check the
 * resulting values, and GetTestSettings maps the whole view model to a GimsTestSettings object
 * through AutoMapper.
 */
using AutoMapper;
using Catel;
using Catel.Collections;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Catel.Windows;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit;
using Dorleria.Toolkit.Localization;
using NetExam.DataAccess.DB.Data;
using RalveVex.SharedDTO;
using SharedNetExam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorleria.NetExam.ViewModels
{
    /// <summary>
    /// Gims client test settings view model.
    /// </summary>
    public class GimsClientTestSettingsViewModel : ClientTestSettingsBaseViewModel
    {
        /// <summary>
        /// Owns the ticket collection shown in UserTicketList; OnPropertyChanged writes the
        /// selected subsection ids into its Subsections.
        /// </summary>
        private readonly UserTicketControlModel m_userTicketControlModel;
        /// <summary>
        /// Source of sections, subsections and themes, used by the constructor, OnPropertyChanged
        /// and ProcessUserTicket.
        /// </summary>
        private readonly IGimsCatalogizer m_gimsCatalogizer;
        /// <summary>
        /// Used only to fetch the error text in ValidateFields.
        /// </summary>
        private readonly ILocalizationService m_localizationService;

        /// <summary>
        /// Leaves all three fields and ClientTestSettings unset, so the members that call the
        /// catalogizer or the ticket model need the full constructor.
        /// </summary>
        public GimsClientTestSettingsViewModel() { }

        public GimsClientTestSettingsViewModel(GimsClientTestSettingsModel clientTestSettingsModel, TestSettingsBaseViewModel testSettingsBaseViewModel, UserTicketControlModel userTicketControlModel, IGimsCatalogizer gimsCatalogizer, ILocalizationService localizationService)
            : base(testSettingsBaseViewModel)
        {
            ClientTestSettings = clientTestSettingsModel;
            // Copies values from the passed view model onto this instance; the SelectedTestingType
            // checks below read what is present after this call.
            Mapper.Map(testSettingsBaseViewModel, this);

            m_userTicketControlModel = userTicketControlModel;
            m_gimsCatalogizer = gimsCatalogizer;
            m_localizationService = localizationService;

            // Update ship type and region lists
            var section = m_gimsCatalogizer.GetSection("Тип судна");
            // For testing types other than FirstLessone, Ticket and CustomTest, a leading entry
            // with Guid.Empty ids lets the user drop the choice; OnPropertyChanged turns that Id
            // into an empty theme list.
            var shipTypes = new List<Group>();
            if (SelectedTestingType?.Type != ETestTypes.FirstLessone && SelectedTestingType?.Type != ETestTypes.Ticket &&
                SelectedTestingType?.Type != ETestTypes.CustomTest)
                shipTypes.Add(new Group { Name = "Тип судна не выбран", Description = "Отказаться от выбора", Id = Guid.Empty, StableId = Guid.Empty });
            // The subsections of the section found by name follow the optional placeholder, in the
            // order the catalogizer returns them.
            shipTypes.AddRange(m_gimsCatalogizer.GetSubsections(section.StableId));
            ShipTypes = new FastObservableCollection<Group>(shipTypes);

            // Same construction as for ship types, with its own placeholder text.
            section = m_gimsCatalogizer.GetSection("Район плавания");
            var shipRegions = new List<Group>();
            if (SelectedTestingType?.Type != ETestTypes.FirstLessone && SelectedTestingType?.Type != ETestTypes.Ticket &&
                SelectedTestingType?.Type != ETestTypes.CustomTest)
                shipRegions.Add(new Group { Name = "Район плавания не выбран", Description = "Отказаться от выбора", Id = Guid.Empty, StableId = Guid.Empty });
            shipRegions.AddRange(m_gimsCatalogizer.GetSubsections(section.StableId));
            ShipRegions = new FastObservableCollection<Group>(shipRegions);

            // Update user ticket list
            if (SelectedTestingType?.Type == ETestTypes.CustomTest && IsAllTesting) ProcessUserTicket();
            // Holds the model's own collection instance, so items added there appear here;
            // assigning it fires the UserTicketList change callback.
            UserTicketList = m_userTicketControlModel.UserTicketCollection;
            // A weak subscription keeps the model's collection from holding this view model alive;
            // each CollectionChanged calls UserCollectionChangedEvent.
            WeakEventListener<GimsClientTestSettingsViewModel, FastObservableCollection<GimsUserTicket>, EventArgs>.SubscribeToWeakEvent(
                this, m_userTicketControlModel.UserTicketCollection, "CollectionChanged",
                new WeakEventListener<GimsClientTestSettingsViewModel, FastObservableCollection<GimsUserTicket>, EventArgs>.OpenInstanceHandler(UserCollectionChangedEvent));
        }

        /// <summary>
        /// The listener passes the target view model as vm; re-raising UserTicketList tells
        /// bindings the contents changed even though the reference is the same.
        /// </summary>
        private void UserCollectionChangedEvent(GimsClientTestSettingsViewModel vm, object sender, EventArgs e)
        {
            vm.RaisePropertyChanged(() => vm.UserTicketList);
        }

        #region Public properties
        /// <summary> view model title </summary>
        public override string Title
        {
            get { return "DefaultClientTestSettingsViewModel view model."; }
        }

        /// <summary>List of available ship types.</summary>
        public FastObservableCollection<Group> ShipTypes
        {
            get { return GetValue<FastObservableCollection<Group>>(ShipTypesProperty); }
            set { SetValue(ShipTypesProperty, value); }
        }

        /// <summary>Selected ship type for exams and lessons.</summary>
        public Group SelectedShipType
        {
            get { return GetValue<Group>(SelectedShipTypeProperty); }
            set { SetValue(SelectedShipTypeProperty, value); }
        }

        /// <summary>Selected ship type for marathon.</summary>
        public IList<Group> SelectedShipTypes
        {
            get { return GetValue<IList<Group>>(SelectedShipTypesProperty); }
            set { SetValue(SelectedShipTypesProperty, value); }
        }

        /// <summary>List of available ship regions.</summary>
        public FastObservableCollection<Group> ShipRegions
        {
            get { return GetValue<FastObservableCollection<Group>>(ShipRegionsProperty); }
            set { SetValue(ShipRegionsProperty, value); }
        }

        /// <summary>Selected ship region for exams and lessons.</summary>
        public Group SelectedShipRegion
        {
            get { return GetValue<Group>(SelectedShipRegionProperty); }
            set { SetValue(SelectedShipRegionProperty, value); }
        }

        /// <summary>Selected ship regions for exams and marathon.</summary>
        public IList<Group> SelectedShipRegions
        {
            get { return GetValue<IList<Group>>(SelectedShipRegionsProperty); }
            set { SetValue(SelectedShipRegionsProperty, value); }
        }

        /// <summary>
        /// List of available ship type tests depends on selected ship type.
        /// </summary>
        public FastObservableCollection<LeafGroup> ShipTypesTests
        {
            get { return GetValue<FastObservableCollection<LeafGroup>>(ShipTypesTessProperty); }
            set { SetValue(ShipTypesTessProperty, value); }
        }

        /// <summary>Selected ship types test.</summary>
        public LeafGroup SelectedShipTypeTest
        {
            get { return GetValue<LeafGroup>(SelectedShipTypeTestProperty); }
            set { SetValue(SelectedShipTypeTestProperty, value); }
        }

        /// <summary>
        /// List of available ship region tests depends on selected region type.
        /// </summary>
        public FastObservableCollection<LeafGroup> RegionTypesTests
        {
            get { return GetValue<FastObservableCollection<LeafGroup>>(RegionTypesTestsProperty); }
            set { SetValue(RegionTypesTestsProperty, value); }
        }

        /// <summary>Selected ship region test.</summary>
        public LeafGroup SelectedShipRegionTest
        {
            get { return GetValue<LeafGroup>(SelectedShipRegionTestProperty); }
            set { SetValue(SelectedShipRegionTestProperty, value); }
        }

        /// <summary>Selected user ticket.</summary>
        [ViewModelToModel(nameof(ClientTestSettings))]
        public GimsUserTicket SelectedUserTicket
        {
            get { return GetValue<GimsUserTicket>(SelectedUserTicketProperty); }
            set { SetValue(SelectedUserTicketProperty, value); }
        }

        /// <summary>Current User ticket list.</summary>
        public FastObservableCollection<GimsUserTicket> UserTicketList
        {
            get { return GetValue<FastObservableCollection<GimsUserTicket>>(UserTicketListProperty); }
            set { SetValue(UserTicketListProperty, value); }
        }

        /// <summary>Num of questions in customizing tests.</summary>
        public int QuestionsInTest
        {
            // Recomputed in OnPropertyChanged on every property change in individual mode, so a
            // value set from outside lasts only until the next change.
            get { return GetValue<int>(QuestionsInTestProperty); }
            set { SetValue(QuestionsInTestProperty, value); }
        }

        /// <summary>Main property which defines a test settings of the current model.</summary>
        public new TestSettingsBase.TestType SelectedTestingType
        {
            // The registration it reads and writes is inherited, so this property shares its
            // stored value with the base class.
            get { return GetValue<TestSettingsBase.TestType>(SelectedTestingTypeProperty); }
            set { SetValue(SelectedTestingTypeProperty, value); }
        }

        /// <summary>Client test settings.</summary>
        [Model]
        public GimsClientTestSettingsModel ClientTestSettings
        {
            // Set once in the constructor; [Model] together with ViewModelToModel lets Catel
            // forward SelectedUserTicket to this model.
            get { return GetValue<GimsClientTestSettingsModel>(ClientTestSettingsProperty); }
            private set { SetValue(ClientTestSettingsProperty, value); }
        }
        #endregion

        #region Register Properties
        public static readonly PropertyData ShipTypesProperty =
            RegisterProperty(nameof(ShipTypes), typeof(FastObservableCollection<Group>));

        public static readonly PropertyData SelectedShipTypeProperty =
            RegisterProperty(nameof(SelectedShipType), typeof(Group));

        public static readonly PropertyData SelectedShipTypesProperty =
            RegisterProperty(nameof(SelectedShipTypes), typeof(IList<Group>));

        public static readonly PropertyData ShipRegionsProperty =
            RegisterProperty(nameof(ShipRegions), typeof(FastObservableCollection<Group>));

        public static readonly PropertyData SelectedShipRegionProperty =
            RegisterProperty(nameof(SelectedShipRegion), typeof(Group));

        public static readonly PropertyData SelectedShipRegionsProperty =
            RegisterProperty(nameof(SelectedShipRegions), typeof(IList<Group>));

        /// <summary>
        /// The default factory gives an empty collection, so the list is non-null before any ship
        /// type is selected.
        /// </summary>
        public static readonly PropertyData ShipTypesTessProperty =
            RegisterProperty(nameof(ShipTypesTests), typeof(FastObservableCollection<LeafGroup>), () => new FastObservableCollection<LeafGroup>());

        public static readonly PropertyData SelectedShipTypeTestProperty =
            RegisterProperty(nameof(SelectedShipTypeTest), typeof(LeafGroup));

        /// <summary>
        /// Same empty default as ShipTypesTests, for region themes.
        /// </summary>
        public static readonly PropertyData RegionTypesTestsProperty =
            RegisterProperty(nameof(RegionTypesTests), typeof(FastObservableCollection<LeafGroup>), () => new FastObservableCollection<LeafGroup>());

        public static readonly PropertyData SelectedShipRegionTestProperty =
            RegisterProperty(nameof(SelectedShipRegionTest), typeof(LeafGroup));

        /// <summary>
        /// Changing the user ticket clears both theme selections, so a ticket and a theme are not
        /// chosen together; each cleared value re-enters OnPropertyChanged.
        /// </summary>
        public static readonly PropertyData SelectedUserTicketProperty =
            RegisterProperty(nameof(SelectedUserTicket), typeof(GimsUserTicket), null, (sender, args) =>
            {
                if (!(sender is GimsClientTestSettingsViewModel vm)) return;
                vm.SelectedShipRegionTest = vm.SelectedShipTypeTest = null;
            });

        public static readonly PropertyData UserTicketListProperty =
            RegisterProperty(nameof(UserTicketList), typeof(FastObservableCollection<GimsUserTicket>), null, (sender, args) =>
            {
                if (!(sender is GimsClientTestSettingsViewModel vm)) return;
                // Outside all-testing mode, a replaced list keeps the selection by matching Id,
                // since the new list may hold different instances; no match yields null.
                if (!vm.IsAllTesting) vm.SelectedUserTicket = vm.UserTicketList?.FirstOrDefault(ticket => ticket?.Id == vm.SelectedUserTicket?.Id);
            });

        public static readonly PropertyData QuestionsInTestProperty =
            RegisterProperty(nameof(QuestionsInTest), typeof(int));

        public static readonly PropertyData ClientTestSettingsProperty =
            RegisterProperty(nameof(ClientTestSettings), typeof(GimsClientTestSettingsModel));
        #endregion

        #region Methods
        /// <summary>
        /// Checks if a test can be start with this settings.
        /// </summary>
        public bool CanStart()
        {
            // Reads SelectedTestingType.Type without a null check, so a testing type must be set.
            // For FirstLessone and Ticket, one entry in either multi-select list is enough: 0
            // types and 2 regions gives true.
            if (SelectedTestingType.Type == ETestTypes.FirstLessone || SelectedTestingType.Type == ETestTypes.Ticket)
                return (SelectedShipTypes?.Count ?? 0) != 0 || (SelectedShipRegions?.Count ?? 0) != 0;
            // A custom test needs a real ticket; an Id of Guid.Empty does not count.
            if (SelectedTestingType.Type == ETestTypes.CustomTest)
                return SelectedUserTicket != null && SelectedUserTicket.Id != Guid.Empty;
            // Every other type needs at least one single selection: a type theme, a region theme
            // or a ticket.
            return SelectedShipRegionTest != null || SelectedShipTypeTest != null || SelectedUserTicket != null;
        }

        /// <summary>
        /// Update available tests after ship type is selected.
        /// </summary>
        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            // The base handler runs first, so its own reactions to the change happen before the
            // recalculations below.
            base.OnPropertyChanged(e);

            // Outside individual testing none of the dependent values are recalculated; only
            // CanStartTest is refreshed at the end.
            if (IsIndividualTesting)
            {
                // Selected ships or regions changed
                if (e.PropertyName == SelectedShipTypeProperty.Name)
                {
                    // A null or placeholder (Guid.Empty) group yields an empty list; otherwise the
                    // themes under the group's StableId replace the whole collection.
                    ShipTypesTests = e.NewValue != null && ((Group)e.NewValue).Id != Guid.Empty
                        ? new FastObservableCollection<LeafGroup>(m_gimsCatalogizer.GetThemes(((Group)e.NewValue).StableId).ToList())
                        : new FastObservableCollection<LeafGroup>();
                }

                // Same rule as for ship types, applied to the region theme list.
                if (e.PropertyName == SelectedShipRegionProperty.Name)
                {
                    RegionTypesTests = e.NewValue != null && ((Group)e.NewValue).Id != Guid.Empty
                        ? new FastObservableCollection<LeafGroup>(m_gimsCatalogizer.GetThemes(((Group)e.NewValue).StableId).ToList())
                        : new FastObservableCollection<LeafGroup>();
                }

                // Update ticket list
                if (e.PropertyName == SelectedShipRegionsProperty.Name ||
                    e.PropertyName == SelectedShipTypesProperty.Name && SelectedTestingType?.Type == ETestTypes.CustomTest)
                {
                    // Because && binds tighter than ||, a change of regions always rebuilds the
                    // subsection ids, but a change of types does so only in CustomTest. Regions
                    // come first, then types, and only their StableIds reach the ticket model.
                    var subsections = new FastObservableCollection<Group>();
                    if (SelectedShipRegions != null) subsections.AddItems(SelectedShipRegions);
                    if (SelectedShipTypes != null) subsections.AddItems(SelectedShipTypes);
                    m_userTicketControlModel.Subsections = subsections.Select(g => g.StableId).ToArray();
                }

                // In CustomTest any property change clears both theme selections, so questions
                // come only from the ticket.
                switch (SelectedTestingType?.Type)
                {
                    case ETestTypes.CustomTest:
                        SelectedShipTypeTest = SelectedShipRegionTest = null;
                        break;
                }

                // Update settings properties
                QuestionsInTest = SelectedTestingType?.Type == ETestTypes.FirstLessone || SelectedTestingType?.Type == ETestTypes.Ticket
                    ? GimsCalculator.GetQuestionNumberInTest((SelectedShipTypes?.Count ?? 0), (SelectedShipRegions?.Count ?? 0)) ?? 0
                    : (SelectedShipTypeTest?.QuestionList.Count ?? 0) + (SelectedShipRegionTest?.QuestionList.Count ?? 0) +
                      (SelectedUserTicket?.QuestionIdList.Count ?? 0);
                if (e.PropertyName == SelectedShipTypeProperty.Name || e.PropertyName == SelectedShipRegionProperty.Name ||
                    e.PropertyName == SelectedShipTypeTestProperty.Name || e.PropertyName == SelectedShipRegionTestProperty.Name ||
                    e.PropertyName == SelectedUserTicketProperty.Name || e.PropertyName == SelectedShipTypesProperty.Name ||
                    e.PropertyName == SelectedShipRegionsProperty.Name)
                {
                    // Recomputed only when a selection changes. For FirstLessone and Ticket it
                    // comes from the calculator on the total number of selected groups. Otherwise
                    // it is null with nothing selected and 1 as soon as anything is.
                    AcceptedErrors = SelectedTestingType?.Type == ETestTypes.FirstLessone || SelectedTestingType?.Type == ETestTypes.Ticket
                        ? GimsCalculator.GetAcceptedErrorNumberInTest((SelectedShipRegions?.Count ?? 0) + (SelectedShipTypes?.Count ?? 0))
                        : SelectedShipTypeTest == null && SelectedShipRegionTest == null && SelectedUserTicket == null ? (int?)null : 1;
                }

                // A selection change discards the current timeout. Setting it to null re-enters
                // this method under the TestTimeout name, where the check below skips
                // recomputation; control then returns here, and the outer call recomputes it.
                if (e.PropertyName == SelectedShipTypeProperty.Name || e.PropertyName == SelectedShipRegionProperty.Name ||
                    e.PropertyName == SelectedShipTypeTestProperty.Name || e.PropertyName == SelectedShipRegionTestProperty.Name ||
                    e.PropertyName == SelectedUserTicketProperty.Name || e.PropertyName == SelectedShipTypesProperty.Name ||
                    e.PropertyName == SelectedShipRegionsProperty.Name) TestTimeout = null;
                // A timeout the user typed in is kept, because a change named TestTimeout never
                // recomputes it; it is replaced only after the next selection change.
                if (TestTimeout == null && e.PropertyName != TestTimeoutProperty.Name)
                {
                    // For FirstLessone and Ticket the calculator derives the timeout from
                    // QuestionsInTest. Otherwise the timeout equals QuestionsInTest, for example
                    // 15 for 15 questions, or null when nothing is selected.
                    TestTimeout = SelectedTestingType?.Type == ETestTypes.FirstLessone || SelectedTestingType?.Type == ETestTypes.Ticket
                        ? GimsCalculator.GetTimeoutInTest(QuestionsInTest)
                        : SelectedShipTypeTest == null && SelectedShipRegionTest == null && SelectedUserTicket == null ? (int?)null : QuestionsInTest;
                }
            }

            // Runs for every property change in both modes, so CanStartTest always reflects the
            // latest selections.
            CanStartTest = CanStart();
        }

        protected override void ValidateFields(List<IFieldValidationResult> validationResults)
        {
            // Equal values pass, and a null AcceptedErrors skips the check: 3 allowed errors
            // against 2 questions gives a field error. The localized text falls back to the
            // built-in message.
            if (AcceptedErrors != null && AcceptedErrors > QuestionsInTest)
                validationResults.Add(FieldValidationResult.CreateError(AcceptedErrorsProperty, m_localizationService.GetValueOrDefault(
                    "TestSettings.ErrorsMoreThanQuestions",
                    "Допустимое количество ошибок не может превышать количество вопросов в тесте.")));
            base.ValidateFields(validationResults);
        }

        protected override void ValidateBusinessRules(List<IBusinessRuleValidationResult> validationResults)
        {
            // Theme-block lessons need at least one of the two themes or a ticket.
            if (SelectedTestingType.Type == ETestTypes.ThemeBloks && SelectedShipRegionTest == null &&
                SelectedShipTypeTest == null && SelectedUserTicket == null)
                validationResults.Add(BusinessRuleValidationResult.CreateError(MessageText.LessonSelectTest));

            // Any number of entries in either list satisfies the check unless every entry is the
            // Guid.Empty placeholder. All returns true on an empty list, so empty, null and
            // placeholder-only lists all count as nothing selected.
            if ((SelectedTestingType.Type == ETestTypes.CustomTest || SelectedTestingType.Type == ETestTypes.FirstLessone ||
                 SelectedTestingType.Type == ETestTypes.Ticket))
                if (SelectedShipRegions == null || SelectedShipRegions.All(g => g.Id == Guid.Empty))
                    if (SelectedShipTypes == null || SelectedShipTypes.All(g => g.Id == Guid.Empty))
                        validationResults.Add(BusinessRuleValidationResult.CreateError(MessageText.LessonSelectShipOrRegion));
        }

        /// <summary>
        /// Get client test settings.
        /// </summary>
        /// <returns>client test settings.</returns>
        public override TestSettingsBase GetTestSettings()
        {
            // Builds a new GimsTestSettings from this view model; which properties carry over is
            // decided by the AutoMapper configuration.
            return Mapper.Map<GimsTestSettings>(this);
        }
        #endregion

        /// <summary>
        /// Splits the selected ticket's subsection ids: an id whose parent section name contains
        /// the ship-type section name goes to ship types, and any other id goes to regions. An id
        /// missing from the matching list adds a null entry.
        /// </summary>
        public void ProcessUserTicket()
        {
            var selectedShipTypes = new List<Group>();
            var selectedShipRegions = new List<Group>();
            SelectedUserTicket?.SubsectionIdList.ForEach(subsectionId =>
            {
                if (m_gimsCatalogizer.GetSectionBySubsectionId(subsectionId).Name.Contains("Тип судна"))
                {
                    selectedShipTypes.Add(
                        ShipTypes.FirstOrDefault(subsection => subsection.StableId == subsectionId));
                    return;
                }

                selectedShipRegions.Add(
                    ShipRegions.FirstOrDefault(subsection => subsection.StableId == subsectionId));
            });
            // Assigning the selection lists below re-enters OnPropertyChanged, which in individual
            // mode resets and recalculates the timeout and accepted errors; saving them here lets
            // the last two lines put back the values present before the call.
            var testTimeout = TestTimeout;
            var acceptedErrors = AcceptedErrors;
            // New list instances ensure SetValue sees a changed reference, so the change handlers
            // run even when the contents match the previous selection.
            SelectedShipTypes = new List<Group>(selectedShipTypes);
            SelectedShipRegions = new List<Group>(selectedShipRegions);
            TestTimeout = testTimeout;
            AcceptedErrors = acceptedErrors;
        }
    }
}
