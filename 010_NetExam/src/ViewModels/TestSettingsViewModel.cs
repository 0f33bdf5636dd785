using Catel.Collections;
using Catel.Data;
using Catel.MVVM;
using Dorleria.NetExam.Controls.Instructor.Groups;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorleria.NetExam.ViewModels {
	/// <summary>
	/// TestSettingsViewModelViewModel view model.
	/// </summary>
	public class TestSettingsViewModelViewModel : ViewModelBase {

		#region Constructors

		bool m_isUpdatingGroup = false;

		/// <summary>
		/// Gets the single instance of the view model.
		/// </summary>
		public static TestSettingsViewModelViewModel Instance { get; }

		static TestSettingsViewModelViewModel()
		{
			Instance = new TestSettingsViewModelViewModel();
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="TestSettingsViewModelViewModel"/> class.
        /// </summary>
        private TestSettingsViewModelViewModel() {

			UpdateGroups();
			UpdateTickets();

            KindOfTestCollection = new List<string>();
            KindOfTestCollection.AddRange(ServiceSettings.Current.TestKindList);
			KindOfTest = KindOfTestCollection.First();

			IsInnerExamMode = false;
			IsIndividualMode = false;
			IsShuffleQuestionsInTicket = false;
			IsShowResultWhileTest = false;
			IsIgnoreErrors = false;
			IsLimitedTime = false;
			IsRandomTicket = false;
			IsAskNewTest = false;
			TestTypeSelector.SelectedCategoryChanged += (sender, args) => UpdateTickets();
		}

		#endregion

        #region Properties



		/// <summary>
		/// Gets the title of the view model.
		/// </summary>
		/// <value>The title.</value>
		public override string Title { get { return "View model title"; } }

		#region Groups property

		/// <summary>
		/// Register the Groups property so it is available in the ViewModel too.
		/// </summary>
		public static readonly PropertyData GroupsCollectionProperty = RegisterProperty("GroupsCollection", typeof(FastObservableCollection<Group>), new FastObservableCollection<Group>());

		public FastObservableCollection<Group> GroupsCollection { get { return GetValue<FastObservableCollection<Group>>(GroupsCollectionProperty); } set { SetValue(GroupsCollectionProperty, value); } }

		/// <summary>
		/// Register the Group property so it is available in the ViewModel too.
		/// </summary>
		public static readonly PropertyData GroupProperty = RegisterProperty("Group", typeof(Group), null, SelectedGroupChangedHandler, true, true);

		public Group Group { get { return GetValue<Group>(GroupProperty); } set { SetValue(GroupProperty, value); } }

		private static void SelectedGroupChangedHandler(object sender, AdvancedPropertyChangedEventArgs advancedPropertyChangedEventArgs)
		{
			TestSettingsViewModelViewModel current = sender as TestSettingsViewModelViewModel;
			if (current == null)
				return;

			// Обновляем выбор в интерфейсе учитыват, что в запущеном экзамене нет окна групп
			if (current.Group != null && GroupControl.Current != null && GroupControl.Current.lvGroups.SelectedItem as Group != current.Group)
                GroupControl.Current.lvGroups.SelectedItem = current.Group;

			current.UpdateTicketCategoriesBySelectedGroup();
		}
		private void UpdateTicketCategoriesBySelectedGroup()
		{
			var studentCategoryToTicketCategoryMap = Database.Entity.StudentCategories.ToDictionary(item => item.Id, item => item.TicketCategory);
			if (Group != null)
				TestTypeSelector.UpdateTicketCategories(Group.Students.Select(item => item.CategoryType).Distinct().Select(item => studentCategoryToTicketCategoryMap[item]));
			else
				TestTypeSelector.UpdateTicketCategories(studentCategoryToTicketCategoryMap.Values.Where(item => item != null).OrderBy(item => item.OrdinalNum));
		}

		#endregion
		#region KindOfTest property
		public static readonly PropertyData KindOfTestProperty = RegisterProperty("KindOfTest", typeof(string));

		public string KindOfTest { get { return GetValue<string>(KindOfTestProperty); } private set { SetValue(KindOfTestProperty, value); } }

		public bool IsKindOfTestEnable { get { return false; } }
		#endregion
		#region KindOfTestCollection property

		/// <summary>
		/// Register the KindOfTestCollection property so it is available in the ViewModel too.
		/// </summary>
		public static readonly PropertyData KindOfTestCollectionProperty = RegisterProperty("KindOfTestCollection", typeof(List<string>));

		public List<string> KindOfTestCollection { get { return GetValue<List<string>>(KindOfTestCollectionProperty); } set { SetValue(KindOfTestCollectionProperty, value); } }

		#endregion

		#region IsInnerExamMode property
		/// <summary>
		/// Register the IsInnerExamMode property so it is available in the ViewModel too.
		/// </summary>
		public static readonly PropertyData IsInnerExamModeProperty = RegisterProperty(
			"IsInnerExamMode", typeof(bool), false,
			(sender, args) =>
			{
				var viewModel = sender as TestSettingsViewModelViewModel;
				if (viewModel != null)
				{
					if (((bool) args.NewValue))
					{
						viewModel.IsAskNewTest = false;
						viewModel.IsShowResultWhileTest = false;
						viewModel.Ticket = null;
						viewModel.IsRandomTicket = true;
					}
					viewModel.RaisePropertyChanged("CanAskNewTest");
				}
			}, true, true);
		public bool IsInnerExamMode { get { return GetValue<bool>(IsInnerExamModeProperty); } set { SetValue(IsInnerExamModeProperty, value); } }

		#endregion
		#region IsIndividualMode property
		/// <summary>
		/// Register the IsIndividualMode property so it is available in the ViewModel too.
		/// </summary>
		public static readonly PropertyData IsIndividualModeProperty = RegisterProperty(
			"IsIndividualMode", typeof(bool), false,
			(sender, args) =>
			{
				var viewModel = sender as TestSettingsViewModelViewModel;
				if (viewModel != null)
				{
					if (((bool) args.NewValue))
						viewModel.TestTypeSelector.SelectedTicketCategory = null;
					else
					{
						viewModel.TestTypeSelector.UpdateSelectedCategory();
						viewModel.IsAskNewTest = false;
					}
					viewModel.RaisePropertyChanged("CanAskNewTest");
				}
			}, true, true);

		public bool IsIndividualMode { get { return GetValue<bool>(IsIndividualModeProperty); } set { SetValue(IsIndividualModeProperty, value); } }

		#endregion
		#region IsShuffleTickets property

		/// <summary>
		/// Register the IsShuffleTickets property so it is available in the ViewModel too.
		/// </summary>
		public static readonly PropertyData IsShuffleTicketsProperty = RegisterProperty("IsShuffleQuestionsInTicket", typeof(bool));

		public bool IsShuffleQuestionsInTicket { get { return GetValue<bool>(IsShuffleTicketsProperty); } set { SetValue(IsShuffleTicketsProperty, value); } }

		#endregion
		#region IsShowResultWhileTest property

		/// <summary>
		/// Register the IsShowResultWhileTest property so it is available in the ViewModel too.
		/// </summary>
		public static readonly PropertyData IsShowResultWhileTestProperty = RegisterProperty("IsShowResultWhileTest", typeof(bool));

		public bool IsShowResultWhileTest { get { return GetValue<bool>(IsShowResultWhileTestProperty); } set { SetValue(IsShowResultWhileTestProperty, value); } }

		#endregion
		#region CanAskNewTest property
		public static readonly PropertyData CanAskNewTestProperty = RegisterProperty("CanAskNewTest", typeof(bool));

		public bool CanAskNewTest { get { return !IsInnerExamMode && (IsIndividualMode || !IsIndividualMode && IsRandomTicket); } }
		#endregion
		#region IsAskNewTest property

		/// <summary>
		/// Register the IsAskNewTest property so it is available in the ViewModel too.
		/// </summary>
		public static readonly PropertyData IsAskNewTestProperty = RegisterProperty("IsAskNewTest", typeof(bool));

		public bool IsAskNewTest { get { return GetValue<bool>(IsAskNewTestProperty); } set { SetValue(IsAskNewTestProperty, value); } }

		#endregion
		#region IsIgnoreErrors property

		/// <summary>
		/// Register the IsIgnoreErrors property so it is available in the ViewModel too.
		/// </summary>
		public static readonly PropertyData IsIgnoreErrorsProperty = RegisterProperty("IsIgnoreErrors", typeof(bool));

		public bool IsIgnoreErrors { get { return GetValue<bool>(IsIgnoreErrorsProperty); } set { SetValue(IsIgnoreErrorsProperty, value); } }

		#endregion
		#region IsRandomTicket property
		public static readonly PropertyData IsRandomTicketProperty = RegisterProperty(
			"IsRandomTicket", typeof(bool), false,
			(sender, args) =>
			{
				var viewModel = sender as TestSettingsViewModelViewModel;
				if (viewModel != null)
				{
					viewModel.RaisePropertyChanged("CanAskNewTest");
					if (!viewModel.CanAskNewTest)
						viewModel.IsAskNewTest = false;
				}
			},
			true, true);

		public bool IsRandomTicket
		{
			get { return GetValue<bool>(IsRandomTicketProperty); }
			set { SetValue(IsRandomTicketProperty, value); }
		}
		#endregion
		#region IsLimitedTime property

		/// <summary>
		/// Register the IsLimitedTime property so it is available in the ViewModel too.
		/// </summary>
		public static readonly PropertyData IsLimitedTimeProperty = RegisterProperty("IsLimitedTime", typeof(bool));

		public bool IsLimitedTime { get { return GetValue<bool>(IsLimitedTimeProperty); } set { SetValue(IsLimitedTimeProperty, value); } }

		#endregion
		#region TestTypeSelector property

		/// <summary>
		/// Register the TestTypes property, so it is available in the ViewModel too.
		/// </summary>
		public static readonly PropertyData TestTypeSelectorProperty = RegisterProperty("TestTypeSelector", typeof(TestTypeSelectorViewModel), () => new TestTypeSelectorViewModel { IsAutoSelectFirstItem = false });
        /// <summary>
        /// Gets the TestTypes value.
        /// </summary>
        public TestTypeSelectorViewModel TestTypeSelector { get { return GetValue<TestTypeSelectorViewModel>(TestTypeSelectorProperty); } set { SetValue(TestTypeSelectorProperty, value); } }
		#endregion

		#region TicketCollection property

		/// <summary>
		/// Register the TicketCollection property so it is available in the ViewModel too.
		/// </summary>
		public static readonly PropertyData TicketCollectionProperty = RegisterProperty("TicketCollection", typeof(FastObservableCollection<Ticket>), new FastObservableCollection<Ticket>());

		public FastObservableCollection<Ticket> TicketCollection { get { return GetValue<FastObservableCollection<Ticket>>(TicketCollectionProperty); } set { SetValue(TicketCollectionProperty, value); } }

		#endregion
		#region Ticket property

		/// <summary>
		/// Register the Ticket property so it is available in the ViewModel too.
		/// </summary>
		public static readonly PropertyData TicketProperty = RegisterProperty("Ticket", typeof(Ticket));

		public Ticket Ticket { get { return GetValue<Ticket>(TicketProperty); } set { SetValue(TicketProperty, value); } }
		#endregion

		#region IsInstructorMode property
		public static readonly PropertyData IsInstructorModeProperty = RegisterProperty("IsInstructorMode", typeof(bool));

		public bool IsInstructorMode { get { return GetValue<bool>(IsInstructorModeProperty); } set { SetValue(IsInstructorModeProperty, value); } }
		#endregion
		#region StartLessonCommand property

		/// <summary>
		/// Starts the lesson.
		/// </summary>
		Command m_startLessonCommand;

		public Command StartLessonCommand { get { return m_startLessonCommand ?? (m_startLessonCommand = new Command(StartLesson, CanStartLesson)); } }

		public event Action OnStartClick;

		/// <summary>
		/// Method to invoke when the StartLessonCommand command is executed.
		/// </summary>
		private void StartLesson()
		{
			if (OnStartClick != null)
				OnStartClick();
		}

		private bool CanStartLesson()
		{
			// В инд. режиме на вид только группу, остальное необязательно
			if (!IsInstructorMode)
				return true;

			if (IsIndividualMode)
				return Group != null;

			// Во внутреннем экзамене нужна категория и тим теста, но не нужен билет
			if (IsInnerExamMode || IsRandomTicket)
				return Group != null && TestTypeSelector.SelectedTestType != null;

			// В обычном экзамене нужна категория и тим теста, Билет если выбрана ручная работа
			return Group != null && TestTypeSelector.SelectedTestType != null && Ticket != null;
		}
		#endregion
		#endregion

		#region Careful

		private void UpdateGroups()
		{
			GroupsCollection.ReplaceRange(Database.GroupsNoAchive.Where(g => g.Students.Any(s => !s.IsArchive && Database.StudentCategories.ContainsKey(s.CategoryType))));
			RaisePropertyChanged("GroupsCollection");
		}

		private void UpdateTickets()
		{
			if (TestTypeSelector.SelectedTestType != null)
				TicketCollection.ReplaceRange(TestTypeSelector.SelectedTestType.Tickets.Where(t => !t.IsArchive).OrderBy(t => t.TicketNumber));
			else
				TicketCollection.Clear();
			StartLessonCommand.RaiseCanExecuteChanged();
		}

		public void UpdateData()
		{
			if (m_isUpdatingGroup)
				return;
			m_isUpdatingGroup = true;
			try
			{
				var selectedGroup = GroupControl.Current != null ? GroupControl.Current.lvGroups.SelectedItem as Group : null;
				TicketCategory selectedTicketCategory = TestTypeSelector.SelectedTicketCategory;
				TestType selectedTestType = TestTypeSelector.SelectedTestType;
				UpdateGroups();
				Group = selectedGroup != null ? GroupsCollection.FirstOrDefault(item => item.Id == selectedGroup.Id) : null;
				if (selectedTicketCategory != null)
					TestTypeSelector.SelectedTicketCategory = selectedTicketCategory;
				if (selectedTestType != null)
					TestTypeSelector.SelectedTestType = selectedTestType;
			}
			finally
			{
				m_isUpdatingGroup = false;
			}
		}
		#endregion
	}
}
