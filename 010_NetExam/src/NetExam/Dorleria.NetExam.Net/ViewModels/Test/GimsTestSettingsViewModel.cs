/*
 * Backs a test-settings form built on Catel properties. The user picks a testing type, whether to
 * test everything or pick individually, ship types and regions, the themes inside them, or a saved
 * user ticket. Every property change goes through OnPropertyChanged. It first rebuilds the
 * dependent lists and selections, then recomputes the question count, then the timeout and allowed
 * error count. The catalog service supplies the sections, subsections and themes. The user-ticket
 * control model is given the stable ids of the chosen groups as its Subsections. Theme selections
 * and the ticket selection exclude each other through property callbacks guarded by
 * m_isResettingSelection.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using NLog;
using Catel;
using Catel.Collections;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using SharedNetExam;
using SharedNetExam.Legacy;
using RalveVex.SharedDTO;
using Dorleria.Toolkit.Localization;
using NetExam.DataAccess.DB.Data;

namespace Dorleria.NetExam.ViewModels
{
	public class GimsTestSettingsViewModel : TestSettingsBaseViewModel
	{
		private readonly IGimsCatalogizer m_gimsCatalogizer;
		private readonly UserTicketControlModel m_userTicketControlModel;
		private readonly ILocalizationService m_localizationService;
		private readonly ILogger m_logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Set while one selection callback clears the competing selection. The cleared property's
		/// own callback then returns early instead of clearing back. For example, picking a ticket
		/// nulls both theme selections, and their callbacks see the flag and leave the ticket
		/// alone.
		/// </summary>
		private bool m_isResettingSelection;

		public GimsTestSettingsViewModel(
			GroupControlModel groupControlModel,
			IGimsCatalogizer gimsCatalogizer,
			TestControlModel testControlModel,
			ITestTypeService testTypeService,
			UserTicketControlModel userTicketControlModel,
			ILocalizationService localizationService)
			: base(groupControlModel, testControlModel, testTypeService)
		{
			m_gimsCatalogizer = gimsCatalogizer;
			m_userTicketControlModel = userTicketControlModel;
			m_localizationService = localizationService;

			// The services are stored above before this assignment because setting the testing
			// type runs OnPropertyChanged, which already uses the catalog and ticket model. This
			// line also assumes the base class's TestingTypes list is not empty.
			SelectedTestingType = TestingTypes[0];

			// Setting UserTicketList runs its callback, which re-picks SelectedUserTicket by Id
			// from the new list.
			UserTicketList = m_userTicketControlModel.UserTicketCollection;

			// Raises a change for the current mode flag so the mode-specific branches in
			// OnPropertyChanged run once for the initial state.
			if (IsAllTesting)
			{
				RaisePropertyChanged(() => IsAllTesting);
			}
			else
			{
				RaisePropertyChanged(() => IsIndividualTesting);
			}

			// A weak subscription means the shared ticket collection does not keep this view model
			// alive. Any change to that collection re-raises UserTicketList.
			Catel.WeakEventListener<GimsTestSettingsViewModel, FastObservableCollection<GimsUserTicket>, EventArgs>.SubscribeToWeakEvent(
				this,
				m_userTicketControlModel.UserTicketCollection,
				"CollectionChanged",
				UserCollectionChangedEvent);
		}

		/// <summary>
		/// The weak listener passes the target view model as the first argument, so the
		/// notification is raised on vm rather than through a captured reference.
		/// </summary>
		private void UserCollectionChangedEvent(
			GimsTestSettingsViewModel vm, object sender, EventArgs e)
		{
			vm.RaisePropertyChanged(() => vm.UserTicketList);
		}


		#region Измененение ключевых свойств

        // ReSharper disable once FunctionComplexityOverflow
        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			// Setting properties inside the branches below re-enters this method for each assigned
			// property. Derived values are recomputed after the branches in a fixed order: query
			// flag, then QuestionsInTest, then timeout and errors. Timeout and errors read
			// QuestionsInTest, so it must be current first. Exceptions are logged and swallowed so
			// a failing catalog call does not break the binding.
			try
			{
				// РЕАКЦИЯ НА ИЗМЕНЕНИЕ ТИПА ТЕСТИРОВАНИЯ

				if (e.PropertyName == SelectedTestingTypeProperty.Name)
				{
					OnSelectedTestingTypeChanged();
				}

				// РЕАКЦИЯ НА ВЫБОР ИНДИВИДУАЛЬНОГО ТЕСТИРОВАНИЯ
				if (e.PropertyName == IsIndividualTestingProperty.Name && IsIndividualTesting)
				{
					OnSelectIndividualTesting();
				}


				// РЕАКЦИЯ НА ВЫБОР ТЕСТИРОВАНИЯ ПО ВСЕМ ВОПРОСАМ
				if (e.PropertyName == IsAllTestingProperty.Name && IsAllTesting)
				{
					OnSelectAllTesting();
				}


				// ИЗМЕНЕНИЕ ТИПА ТЕПЛОХОДА

				if (e.PropertyName == SelectedShipTypeProperty.Name)
				{
					// FirstLessone and Ticket count whole sections rather than themes, so their
					// theme lists stay empty (see OnSelectedTestingTypeChanged) and a ship type
					// change must not refill them.
					if (SelectedTestingType?.Type != ETestTypes.FirstLessone
						&& SelectedTestingType?.Type != ETestTypes.Ticket)
					{
						OnSelectedShipTypeChanged(e);   
					}
				}


				// ИЗМЕНЕНИЕ РАЙОНА ПЛАВАНИЯ

				if (e.PropertyName == SelectedShipRegionProperty.Name)
				{
					if (SelectedTestingType?.Type != ETestTypes.FirstLessone
					    && SelectedTestingType?.Type != ETestTypes.Ticket)
					{
						OnSelectedShipRegionChanged(e);
					}
				}

				// ИЗМЕНЕНИЕ КОЛВО ВЫБРАННЫХ ТИПОВ


				if (e.PropertyName == SelectedShipRegionsProperty.Name ||
					e.PropertyName == SelectedShipTypesProperty.Name && SelectedTestingType?.Type == ETestTypes.CustomTest)
				{
					OnSelectedValuesChanged(e);
				}

				UpdateQueryForNewTest();

				UpdateQuestionsItTest();

				// Only these properties trigger recalculation of the timeout and allowed errors.
				// Changes to TestTimeout or AcceptedErrors themselves are not listed, so values
				// the user types are not overwritten by this block.
				if (e.PropertyName == IsIndividualTestingProperty.Name
				    || e.PropertyName == IsAllTestingProperty.Name
				    || e.PropertyName == SelectedTestingTypeProperty.Name
				    || e.PropertyName == SelectedShipTypeProperty.Name
				    || e.PropertyName == SelectedShipRegionProperty.Name
				    || e.PropertyName == SelectedShipTypeTestsProperty.Name
				    || e.PropertyName == SelectedShipRegionTestProperty.Name
				    || e.PropertyName == SelectedUserTicketProperty.Name
				    || e.PropertyName == SelectedShipTypesProperty.Name
				    || e.PropertyName == SelectedShipRegionsProperty.Name
				)
				{
					UpdateTestTimeout(e);

					UpdateAcceptedErrors(e);
				}
			}
			catch (Exception exception)
			{
				m_logger.Error(exception);
			}
		}

		/// <summary>
		/// FirstLessone always disables the option. Other types enable it only when IsAllTesting is
		/// false. Once disabled, the flag is forced false so no stale true value stays behind.
		/// </summary>
		private void UpdateQueryForNewTest()
		{
			if (SelectedTestingType != null && SelectedTestingType.Type == ETestTypes.FirstLessone)
			{
				IsQueryForNewTestEnabled = false;
			}
			else
			{
				IsQueryForNewTestEnabled = !IsAllTesting;
			}

			if (!IsQueryForNewTestEnabled)
			{
				IsQueryForNewTest = false;
			}
		}

		/// <summary>
		/// In all-testing mode with FirstLessone or Ticket, the count comes from the calculator
		/// using how many types and regions are selected; a null result becomes 0. Otherwise it is
		/// the sum of question lists from the chosen ship-type theme, region theme and ticket. For
		/// example, 10 + 5 + 0 gives 15.
		/// </summary>
		private void UpdateQuestionsItTest()
		{
			if (IsAllTesting
				&& (SelectedTestingType?.Type == ETestTypes.FirstLessone
			   || SelectedTestingType?.Type == ETestTypes.Ticket))
			{
				var shipTypes = SelectedShipTypes?.Count ?? 0;

				var shipRegions = SelectedShipRegions?.Count ?? 0;

				QuestionsInTest = GimsCalculator.GetQuestionNumberInTest(shipTypes, shipRegions) ?? 0;

				return;
			}

			QuestionsInTest = (SelectedShipTypeTest?.QuestionList.Count ?? 0) +
			                  (SelectedShipRegionTest?.QuestionList.Count ?? 0) +
			                  (SelectedUserTicket?.QuestionIdList.Count ?? 0);
		}

		/// <summary>
		/// The zero-question check comes first so that an empty test clears the value even if the
		/// user had edited it.
		/// </summary>
		private void UpdateAcceptedErrors(
			AdvancedPropertyChangedEventArgs e)
		{
			// В случае выбора 0 вопросов все валидатоы будут падать, показывая ошибка о допустимом числе ошибок больше количестве вопросов,
			// чего в этом случае нет
			if (QuestionsInTest < 1)
			{
				AcceptedErrors = null;

				return;
			}

			// Если юзер сам укажет допустимое число ошибок, перерасчитывание не выполняется
			if (e.PropertyName == AcceptedErrorsProperty.Name)
			{
				return;
			}

			// The whole-section case gives the calculator the total number of chosen sections. For
			// example, 2 regions plus 1 ship type pass 3.
			if (IsAllTesting
				&& (SelectedTestingType?.Type == ETestTypes.FirstLessone
			   || SelectedTestingType?.Type == ETestTypes.Ticket))
			{
				int sectionCount = (SelectedShipRegions?.Count ?? 0) + (SelectedShipTypes?.Count ?? 0);

				AcceptedErrors = GimsCalculator.GetAcceptedErrorNumberInTest(sectionCount);

				return;
			}

			// For single themes or a ticket, one allowed error is the default when anything is
			// chosen; otherwise the value is null.
			AcceptedErrors =
				SelectedShipTypeTest != null
				|| SelectedShipRegionTest != null
				|| SelectedUserTicket != null
					? (int?) 1
					: null;
		}

		/// <summary>
		/// In the whole-section case the timeout is derived from QuestionsInTest by the calculator.
		/// Otherwise it equals the question count, for example 15 for 15 questions, when a theme or
		/// ticket is chosen, and null when nothing is.
		/// </summary>
		private void UpdateTestTimeout(
			AdvancedPropertyChangedEventArgs e)
		{
			if (e.PropertyName == TestTimeoutProperty.Name)
			{
				return;
			}

			if (SelectedTestingType != null &&
				(SelectedTestingType.Type == ETestTypes.Ticket
				|| SelectedTestingType.Type == ETestTypes.FirstLessone)
				&& IsAllTesting)
			{
				TestTimeout = GimsCalculator.GetTimeoutInTest(QuestionsInTest);

				return;
			}

			TestTimeout =
				SelectedShipTypeTest != null
				|| SelectedShipRegionTest != null
				|| SelectedUserTicket != null
					? (int?) QuestionsInTest
					: null;
		}

		/// <summary>
		/// The type and region lists are rebuilt only outside individual mode. Choosing
		/// FirstLessone then forces individual mode, which re-enters OnPropertyChanged and runs
		/// OnSelectIndividualTesting; that clears the lists that were just built.
		/// </summary>
		private void OnSelectedTestingTypeChanged()
		{
			if (!IsIndividualTesting)
			{
				ResolveShipTypesAndRegions();
			}

			if (SelectedTestingType.Type == ETestTypes.FirstLessone)
			{
				IsIndividualTesting = true;
			}

			if (SelectedTestingType?.Type == ETestTypes.FirstLessone
			    || SelectedTestingType?.Type == ETestTypes.Ticket)
			{
				ShipTypesTests = new FastObservableCollection<LeafGroup>();
				RegionTypesTests = new FastObservableCollection<LeafGroup>();

				// A list holding only Guid.Empty is the reset value handed to the ticket model
				// whenever tickets are not chosen by section.
				m_userTicketControlModel.Subsections = new List<Guid> {Guid.Empty};
				SelectedUserTicket = null;

				return;
			}

			if (SelectedTestingType?.Type == ETestTypes.ThemeBloks)
			{
				// Themes are loaded for the currently selected type and region. The placeholder
				// entry, whose Id is Guid.Empty, yields an empty list.
				ShipTypesTests = SelectedShipType != null && SelectedShipType.Id != Guid.Empty
					? new FastObservableCollection<LeafGroup>(
						m_gimsCatalogizer.GetThemes(SelectedShipType.StableId).ToList())
					: new FastObservableCollection<LeafGroup>();

				RegionTypesTests = SelectedShipRegion != null && SelectedShipRegion.Id != Guid.Empty
					? new FastObservableCollection<LeafGroup>(
						m_gimsCatalogizer.GetThemes(SelectedShipRegion.StableId).ToList())
					: new FastObservableCollection<LeafGroup>();

				m_userTicketControlModel.Subsections = new List<Guid> {Guid.Empty};
				SelectedUserTicket = null;

				return;
			}

			if (SelectedTestingType?.Type == ETestTypes.CustomTest)
			{
				ShipTypesTests = new FastObservableCollection<LeafGroup>();
				RegionTypesTests = new FastObservableCollection<LeafGroup>();

				// CustomTest hands the ticket model the stable ids of the chosen ship types, or
				// the Guid.Empty reset value when none are chosen.
				m_userTicketControlModel.Subsections = SelectedShipTypes != null
					? SelectedShipTypes.Select(g => g.StableId).ToArray()
					: new[] {Guid.Empty};
			}
		}

		private void OnSelectedShipRegionChanged(
			AdvancedPropertyChangedEventArgs e)
		{
			// e.NewValue is the newly selected Group. Null or the placeholder with an empty Id
			// clears the region theme list instead of querying the catalog.
			RegionTypesTests = e.NewValue != null && ((Group) e.NewValue).Id != Guid.Empty
				? new FastObservableCollection<LeafGroup>(
					m_gimsCatalogizer.GetThemes(((Group) e.NewValue).StableId).ToList())
				: new FastObservableCollection<LeafGroup>();
		}

		private void OnSelectedShipTypeChanged(
			AdvancedPropertyChangedEventArgs e)
		{
			// Same rule as for regions: null or the empty-Id placeholder gives an empty theme
			// list.
			ShipTypesTests = e.NewValue != null && ((Group) e.NewValue).Id != Guid.Empty
				? new FastObservableCollection<LeafGroup>(m_gimsCatalogizer.GetThemes(((Group) e.NewValue).StableId).ToList())
				: new FastObservableCollection<LeafGroup>();
		}

		/// <summary>
		/// Regions come first and ship types follow. If both lists are null, the ticket model gets
		/// an empty id array.
		/// </summary>
		private void OnSelectedValuesChanged(AdvancedPropertyChangedEventArgs e)
		{
			var groups = new FastObservableCollection<Group>();

			if (SelectedShipRegions != null)
			{
				groups.AddItems(SelectedShipRegions);
			}

			if (SelectedShipTypes != null)
			{
				groups.AddItems(SelectedShipTypes);
			}

			m_userTicketControlModel.Subsections = groups.Select(g => g.StableId).ToArray();
		}

		private void OnSelectAllTesting()
		{
			ResolveShipTypesAndRegions();
			// Cleared here and recomputed by UpdateTestTimeout later in the same OnPropertyChanged
			// pass.
			TestTimeout = null;
		}

		private void OnSelectIndividualTesting()
		{
			// Each assignment below re-enters OnPropertyChanged. Clearing the lists and selections
			// empties the ship and region pickers and resets the ticket filter for individual
			// mode.
			ShipTypes = new FastObservableCollection<Group>();
			SelectedShipType = null;
			ShipRegions = new FastObservableCollection<Group>();
			SelectedShipRegion = null;

			m_userTicketControlModel.Subsections = new List<Guid> {Guid.Empty};
			SelectedUserTicket = null;
		}

		#endregion


		#region Данные представления

		public override string Title => "GimsTestSettings view model.";

		/// <summary>
		/// Declared as IList, but the code in this class always assigns a FastObservableCollection.
		/// </summary>
		public static readonly PropertyData ShipTypesProperty = RegisterProperty(
			"ShipTypes", typeof(IList<Group>));

		public IList<Group> ShipTypes
		{
			get => GetValue<IList<Group>>(ShipTypesProperty);
			set => SetValue(ShipTypesProperty, value);
		}


		public static readonly PropertyData SelectedShipTypeProperty = RegisterProperty("SelectedShipType",
			typeof(Group));

		public Group SelectedShipType
		{
			get => GetValue<Group>(SelectedShipTypeProperty);
			set => SetValue(SelectedShipTypeProperty, value);
		}

		public static readonly PropertyData SelectedShipTypesProperty = RegisterProperty(
			"SelectedShipTypes", typeof(IList<Group>));

		public IList<Group> SelectedShipTypes
		{
			get => GetValue<IList<Group>>(SelectedShipTypesProperty);
			set => SetValue(SelectedShipTypesProperty, value);
		}

		public static readonly PropertyData ShipRegionsProperty = RegisterProperty(
			"ShipRegions", typeof(FastObservableCollection<Group>));

		public FastObservableCollection<Group> ShipRegions
		{
			get => GetValue<FastObservableCollection<Group>>(ShipRegionsProperty);
			set => SetValue(ShipRegionsProperty, value);
		}

		public static readonly PropertyData SelectedShipRegionProperty = RegisterProperty("SelectedShipRegion",
			typeof(Group));

		public Group SelectedShipRegion
		{
			get => GetValue<Group>(SelectedShipRegionProperty);
			set => SetValue(SelectedShipRegionProperty, value);
		}

		public static readonly PropertyData SelectedShipRegionsProperty = RegisterProperty(
			"SelectedShipRegions", typeof(IList<Group>));

		public IList<Group> SelectedShipRegions
		{
			get => GetValue<IList<Group>>(SelectedShipRegionsProperty);
			set => SetValue(SelectedShipRegionsProperty, value);
		}

		public static readonly PropertyData ShipTypesTessProperty = RegisterProperty(
			"ShipTypesTests", typeof(FastObservableCollection<LeafGroup>),
			() => new FastObservableCollection<LeafGroup>());

		public FastObservableCollection<LeafGroup> ShipTypesTests
		{
			get => GetValue<FastObservableCollection<LeafGroup>>(ShipTypesTessProperty);
			set => SetValue(ShipTypesTessProperty, value);
		}

		/// <summary>
		/// Any change, including a change to null, clears the user ticket unless the change is
		/// itself part of a reset.
		/// </summary>
		public static readonly PropertyData SelectedShipTypeTestsProperty
			= RegisterProperty(
				"SelectedShipTypeTest",
				typeof(LeafGroup),
				null,
				(sender, args) =>
				{
					if (!(sender is GimsTestSettingsViewModel vm) || vm.m_isResettingSelection)
					{
						return;
					}

					vm.m_isResettingSelection = true;
					vm.SelectedUserTicket = null;
					vm.m_isResettingSelection = false;
				});

		public LeafGroup SelectedShipTypeTest
		{
			get => GetValue<LeafGroup>(SelectedShipTypeTestsProperty);
			set => SetValue(SelectedShipTypeTestsProperty, value);
		}

		public static readonly PropertyData RegionTypesTestsProperty = RegisterProperty(
			"RegionTypesTests", typeof(FastObservableCollection<LeafGroup>),
			() => new FastObservableCollection<LeafGroup>());

		public FastObservableCollection<LeafGroup> RegionTypesTests
		{
			get => GetValue<FastObservableCollection<LeafGroup>>(RegionTypesTestsProperty);
			set => SetValue(RegionTypesTestsProperty, value);
		}

		/// <summary>
		/// Choosing or clearing a ticket nulls both theme selections. The flag stops their
		/// callbacks from nulling the ticket back.
		/// </summary>
		public static readonly PropertyData SelectedUserTicketProperty
			= RegisterProperty(
				"SelectedUserTicket",
				typeof(GimsUserTicket),
				null,
				(sender, args) =>
				{
					if (!(sender is GimsTestSettingsViewModel vm) || vm.m_isResettingSelection)
					{
						return;
					}

					vm.m_isResettingSelection = true;
					vm.SelectedShipRegionTest = vm.SelectedShipTypeTest = null;
					vm.m_isResettingSelection = false;
				});


		public GimsUserTicket SelectedUserTicket
		{
			get => GetValue<GimsUserTicket>(SelectedUserTicketProperty);
			set => SetValue(SelectedUserTicketProperty, value);
		}

		/// <summary>
		/// When the list instance is replaced, the selection moves to the ticket with the same Id
		/// in the new list, or to null if no such ticket exists.
		/// </summary>
		public static readonly PropertyData UserTicketListProperty =
			RegisterProperty(
				"UserTicketList",
				typeof(FastObservableCollection<GimsUserTicket>),
				null,
				(sender, args) =>
				{
					if (!(sender is GimsTestSettingsViewModel vm))
					{
						return;
					}

					vm.SelectedUserTicket =
						vm.UserTicketList?.FirstOrDefault(ticket =>
							ticket?.Id == vm.SelectedUserTicket?.Id);
				});

		public FastObservableCollection<GimsUserTicket> UserTicketList
		{
			get => GetValue<FastObservableCollection<GimsUserTicket>>(UserTicketListProperty);
			set => SetValue(UserTicketListProperty, value);
		}

		public static readonly PropertyData SelectedShipRegionTestProperty
			= RegisterProperty(
				"SelectedShipRegionTest",
				typeof(LeafGroup),
				null,
				(sender, args) =>
				{
					if (!(sender is GimsTestSettingsViewModel vm) || vm.m_isResettingSelection)
					{
						return;
					}

					vm.m_isResettingSelection = true;
					vm.SelectedUserTicket = null;
					vm.m_isResettingSelection = false;
				});

		public LeafGroup SelectedShipRegionTest
		{
			get => GetValue<LeafGroup>(SelectedShipRegionTestProperty);
			set => SetValue(SelectedShipRegionTestProperty, value);
		}

		public static readonly PropertyData QuestionsInTestProperty =
			RegisterProperty("QuestionsInTest", typeof(int));

		public int QuestionsInTest
		{
			get => GetValue<int>(QuestionsInTestProperty);
			set => SetValue(QuestionsInTestProperty, value);
		}

		#endregion


		#region Команды тестов

		protected override void StartTest()
		{
			m_logger.Info("Начать сессию");
			// Forces validation, which includes the ValidateFields check below.
			Validate(true);

			m_logger.Debug("StartTest {this}", this);
		}

		/// <summary>
		/// All-testing mode first requires a positive question count plus both an error limit and a
		/// timeout. A group must be selected in every case. In all-testing mode, types other than
		/// FirstLessone and Ticket also need a theme or ticket. Individual mode with a group
		/// passes.
		/// </summary>
		protected override bool CanStartTest()
        {
	        if (IsAllTesting)
            {
                if (QuestionsInTest < 1 ||
                    AcceptedErrors == null ||
                    TestTimeout == null || AcceptedErrors == null)
                {
                    return false;
                }
            }

            bool areTestsSelected =
                SelectedShipTypeTest != null ||
                SelectedShipRegionTest != null || 
                SelectedUserTicket != null;

            if (SelectedGroup != null)
            {
	            if (!areTestsSelected && IsAllTesting
	                                && SelectedTestingType?.Type != ETestTypes.FirstLessone
	                                && SelectedTestingType?.Type != ETestTypes.Ticket)
	            {
		            return false;
	            }

	            return true;
            }

            return false;
        }

		#endregion


		#region Расчетные методы класса

		public override ETestProcedures GetTestProcedure()
		{
			// The key pairs the selected testing type with false, so SelectedTestingType must be
			// set before this is called.
			return TestProcedureUtil.TestTypeAndMethodicToTestProcedureDictionary[
				new Tuple<ETestTypes, bool>(SelectedTestingType.Type, false)];
		}

		public override ClientTestSettingsBaseViewModel CreateClientTestSettings(TestModel testModel)
		{
			// The fresh settings model is attached to testModel before the client view model is
			// created from it. That view model receives the model and this instance, and
			// TypeFactory fills any remaining constructor parameters.
			testModel.ClientTestSettingsModel =
				new GimsClientTestSettingsModel();

			var vm = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<GimsClientTestSettingsViewModel>(
					testModel.ClientTestSettingsModel,
					this);

			Argument.IsNotNull(() => vm);

			return vm;
		}

		#endregion


		#region Переопределение base методов

		protected override void ValidateFields(
			List<IFieldValidationResult> validationResults)
		{
            // Comparing a null AcceptedErrors is false, so an unset limit adds no error. For
            // example, 5 allowed errors against 3 questions fails.
            if (AcceptedErrors > QuestionsInTest)
            {
                validationResults.Add(FieldValidationResult.CreateError(
                    AcceptedErrorsProperty,
                    m_localizationService.GetValueOrDefault(
                        "TestSettings.ErrorsMoreThanQuestions",
                        "Допустимое количество ошибок не может превышать " +
                        "количество вопросов в тесте.")));
            }
        }

		#endregion


		#region Реализация класса

		/// <summary>
		/// Loads the subsections of the two named catalog sections. An empty-id "not selected"
		/// placeholder is prepended except for CustomTest and Ticket. Each picker then selects its
		/// first entry: the placeholder, or the first real subsection, which requires the catalog
		/// to return at least one.
		/// </summary>
		private void ResolveShipTypesAndRegions()
		{

			var section = m_gimsCatalogizer.GetSection("Тип судна");
			var shipTypes = new List<Group>();
			if (SelectedTestingType?.Type != ETestTypes.CustomTest
			    && SelectedTestingType?.Type != ETestTypes.Ticket)
			{
				shipTypes.Add(new Group
				{
					Name = "Тип судна не выбран",
					Description = "Отказаться от выбора",
					Id = Guid.Empty,
					StableId = Guid.Empty
				});
			}

			shipTypes.AddRange(m_gimsCatalogizer.GetSubsections(section.StableId));
			ShipTypes = new FastObservableCollection<Group>(shipTypes);
			SelectedShipType = ShipTypes[0];

			section = m_gimsCatalogizer.GetSection("Район плавания");
			var shipRegions = new List<Group>();
			if (SelectedTestingType?.Type != ETestTypes.CustomTest
			    && SelectedTestingType?.Type != ETestTypes.Ticket)
			{
				shipRegions.Add(new Group
				{
					Name = "Район плавания не выбран",
					Description = "Отказаться от выбора",
					Id = Guid.Empty,
					StableId = Guid.Empty
				});
			}

			shipRegions.AddRange(m_gimsCatalogizer.GetSubsections(section.StableId));
			ShipRegions = new FastObservableCollection<Group>(shipRegions);
			SelectedShipRegion = ShipRegions[0];
		}

		#endregion
	}
}
