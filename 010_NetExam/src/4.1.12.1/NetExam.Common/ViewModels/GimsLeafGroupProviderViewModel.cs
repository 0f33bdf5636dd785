/*
 * Builds a filtered list of question groups and fills the question list for the chosen ticket or
 * topic. Seven checkbox flags write true or false into SubsectionsDictionary under fixed
 * subsection names, and two master flags set their groups of child flags together. Any other
 * property change rebuilds LeafGroupCollection from the catalogizer's sections, subsections and
 * themes, and hands the checked subsection ids and the outdated groups to the shared
 * UserTicketControlModel. Changing UserTicket or SelectedTopic instead refills
 * TestListControlModel.QuestionsCollection with numbered QuestionViewModels.
 */
using Catel;
using Catel.Collections;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.ViewModels.Design.DataModels;
using RalveVex.SharedDTO;
using RalveVex.SharedDTO.Versioning;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Dorleria.NetExam.ViewModels
{
	public class GimsLeafGroupProviderViewModel : EditorLeafGroupProviderViewModelBase
	{
		#region Properties
		private readonly IGimsCatalogizer _gimsCatalogizer;
		private readonly UserTicketControlModel _userTicketControlModel;

		/// <summary>
		/// Keyed by subsection name; filled only by the seven checkbox callbacks, and a subsection
		/// whose name is absent or maps to false is left out of every rebuild.
		/// </summary>
		public IDictionary<string, bool> SubsectionsDictionary = new Dictionary<string, bool>();
		#endregion Properties

		#region Constructors
		/// <summary>
		/// Used by the design-time subclass; it leaves the catalogizer and both control models
		/// unset.
		/// </summary>
		protected GimsLeafGroupProviderViewModel() { }
		public GimsLeafGroupProviderViewModel(IGimsCatalogizer gimsCatalogizer, UserTicketControlModel userTicketControlModel, TestListControlModel testListControlModel)
		{
			_gimsCatalogizer = gimsCatalogizer;
			_userTicketControlModel = userTicketControlModel;
			TestListControlModel = testListControlModel;
			// The collections are taken from the shared ticket model, so this view model and the
			// ticket model work on the same collection objects.
			UserTicketCollection = _userTicketControlModel.UserTicketCollection;
			OutdatedTicketCollection = _userTicketControlModel.OutdatedTicketCollection;

			// Raises a change notification for each of the seven subsection flags.
			RaisePropertyChanged(() => IsMMCChecked);
			RaisePropertyChanged(() => IsMPCChecked);
			RaisePropertyChanged(() => IsGChecked);
			RaisePropertyChanged(() => IsCOKChecked);
			RaisePropertyChanged(() => IsBBPChecked);
			RaisePropertyChanged(() => IsBPChecked);
			RaisePropertyChanged(() => IsMPChecked);
		}
		#endregion Constructors

		#region PropertyDatas

		public static readonly PropertyData UserTicketProperty = RegisterProperty("UserTicket", typeof(UserTicket), null, (sender, args) =>
		{
			var userTicketViewModel = sender as GimsLeafGroupProviderViewModel;
			if (userTicketViewModel == null)
				return;

			var userTicketNew = args.NewValue as UserTicket;
			if (userTicketNew == null)
				return;

			// The ticket's question ids are resolved and materialised once, so the numbering below
			// can search the list.
			var questionsList = userTicketViewModel._gimsCatalogizer.GetQuestionsByIdList(userTicketNew.QuestionIdList).ToList();

			using (userTicketViewModel.TestListControlModel.QuestionsCollection.SuspendChangeNotifications())
			{
				userTicketViewModel.TestListControlModel.QuestionsCollection.ReplaceRange(
					questionsList
						.Select(question =>
						{
							// Each question's number is its 1-based position found by IndexOf,
							// e.g. three questions become 1, 2 and 3; equal entries all get the
							// number of the first one.
							var questionViewModel = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<QuestionViewModel>(question, questionsList.IndexOf(question) + 1, false);
							// Throws if the factory returned null, instead of putting a null item
							// into the collection.
							Argument.IsNotNull(() => questionViewModel);
							return questionViewModel;
						}));
			}
		}, true);

		/// <summary>
		/// <see cref="SelectedTopicProperty"/> – выбранный раздел
		/// </summary >
		public static readonly PropertyData SelectedTopicProperty = RegisterProperty("SelectedTopic", typeof(LeafGroup), null, (sender, args) =>
		{
			var viewModel = sender as GimsLeafGroupProviderViewModel;
			if (viewModel == null)
				return;

			var leafGroup = (LeafGroup) args.NewValue;
			if (leafGroup == null)
				return;

			using (viewModel.TestListControlModel.QuestionsCollection.SuspendChangeNotifications())
			{
				// Same rebuild as for UserTicket, but driven by the topic's question id list.
				var questionsList = viewModel._gimsCatalogizer.GetQuestionsByIdList(leafGroup.QuestionList).ToList();
				viewModel.TestListControlModel.QuestionsCollection.ReplaceRange(
					questionsList
						.Select(question =>
						{
							var questionViewModel = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<QuestionViewModel>(question, questionsList.IndexOf(question) + 1, false);
							Argument.IsNotNull(() => questionViewModel);
							return questionViewModel;
						}));
			}

		}, true);

		/// <summary>
		/// Gets or sets the property value.
		/// </summary>
		[ViewModelToModel(nameof(TestListControlModel))]
		public UserTicket UserTicket
		{
			get { return GetValue<UserTicket>(UserTicketProperty); }
			set { SetValue(UserTicketProperty, value); }
		}

		/// <summary>
		/// Gets or sets the property value.
		/// </summary>
		[ViewModelToModel(nameof(TestListControlModel))]
		public LeafGroup SelectedTopic
		{
			get { return GetValue<LeafGroup>(SelectedTopicProperty); }
			set { SetValue(SelectedTopicProperty, value); }
		}

		/// <summary>
		/// <see cref="TestListControlModelProperty"/> – модель выбираемых вопросов для теста
		/// </summary >
		public static readonly PropertyData TestListControlModelProperty = RegisterProperty("TestListControlModel", typeof(TestListControlModel));

		/// <summary>
		/// Gets or sets the property value.
		/// </summary>
		[Model]
		public TestListControlModel TestListControlModel
		{
			get { return GetValue<TestListControlModel>(TestListControlModelProperty); }
			private set { SetValue(TestListControlModelProperty, value); }
		}

		/// <summary>
		/// Master flag for the ship-type subsections ММС, МПС, Г and СОК.
		/// </summary>
		public static readonly PropertyData IsShipTypeCheckedProperty = RegisterProperty("IsShipTypeChecked", typeof(bool), () => true, (sender, args) =>
		{
			var viewModel = sender as GimsLeafGroupProviderViewModel;
			if (viewModel == null)
				return;

			try
			{
				// The flag makes each child setter's OnPropertyChanged return early, so the tree
				// is not rebuilt once per child; finally clears it even if a setter throws.
				viewModel.m_suspendPropertyChanged = true;
				viewModel.IsGChecked = viewModel.IsCOKChecked = (bool)args.NewValue;
				viewModel.IsMMCChecked = viewModel.IsMPCChecked = (bool)args.NewValue;
			}
			finally
			{
				viewModel.m_suspendPropertyChanged = false;
			}
		}, true);

		public bool IsShipTypeChecked
		{
			get { return GetValue<bool>(IsShipTypeCheckedProperty);}
			set {SetValue(IsShipTypeCheckedProperty, value);}
		}

		public static readonly PropertyData IsMMCProperty = RegisterProperty("IsMMCChecked", typeof(bool), () => true, (sender, args) =>
		{
			var viewModel = sender as GimsLeafGroupProviderViewModel;
			if (viewModel == null)
				return;

			// The key must match the subsection name coming from the catalogizer exactly, or the
			// filter in OnPropertyChanged treats it as unchecked.
			viewModel.SubsectionsDictionary["ММС"] = (bool) args.NewValue;
		}, true);

		public bool IsMMCChecked
		{
			get { return GetValue<bool>(IsMMCProperty); }
			set { SetValue(IsMMCProperty, value); }
		}

		public static readonly PropertyData IsMPCProperty = RegisterProperty("IsMPCChecked", typeof(bool), () => true, (sender, args) =>
		{
			var viewModel = sender as GimsLeafGroupProviderViewModel;
			if (viewModel == null)
				return;

			viewModel.SubsectionsDictionary["МПС"] = (bool) args.NewValue;
		}, true);

		public bool IsMPCChecked
		{
			get { return GetValue<bool>(IsMPCProperty); }
			set { SetValue(IsMPCProperty, value); }
		}

		public static readonly PropertyData IsGProperty = RegisterProperty("IsGChecked", typeof(bool), () => true, (sender, args) =>
		{
			var viewModel = sender as GimsLeafGroupProviderViewModel;
			if (viewModel == null)
				return;

			viewModel.SubsectionsDictionary["Г"] = (bool) args.NewValue;
		}, true);

		public bool IsGChecked
		{
			get { return GetValue<bool>(IsGProperty); }
			set { SetValue(IsGProperty, value); }
		}

		public static readonly PropertyData IsCOKProperty = RegisterProperty("IsCOKChecked", typeof(bool), () => true, (sender, args) =>
		{
			var viewModel = sender as GimsLeafGroupProviderViewModel;
			if (viewModel == null)
				return;

			viewModel.SubsectionsDictionary["СОК"] = (bool) args.NewValue;
		}, true);

		public bool IsCOKChecked
		{
			get { return GetValue<bool>(IsCOKProperty); }
			set { SetValue(IsCOKProperty, value); }
		}

		/// <summary>
		/// Master flag for the region subsections ВВП, ВП and МП, built like IsShipTypeChecked.
		/// </summary>
		public static readonly PropertyData IsRegionTypeCheckedProperty = RegisterProperty<bool>("IsRegionTypeChecked", typeof(bool), true, (sender, args) =>
		{
			var viewModel = sender as GimsLeafGroupProviderViewModel;
			if (viewModel == null)
				return;

			try
			{
				viewModel.m_suspendPropertyChanged = true;
				viewModel.IsBBPChecked = viewModel.IsBPChecked = viewModel.IsMPChecked = (bool)args.NewValue;
			}
			finally
			{
				viewModel.m_suspendPropertyChanged = false;
			}
		}, true);

		public bool IsRegionTypeChecked
		{
			get { return GetValue<bool>(IsRegionTypeCheckedProperty); }
			set { SetValue(IsRegionTypeCheckedProperty, value); }
		}

		public static readonly PropertyData IsBBPProperty = RegisterProperty("IsBBPChecked", typeof(bool), () => true, (sender, args) =>
		{
			var viewModel = sender as GimsLeafGroupProviderViewModel;
			if (viewModel == null)
				return;

			viewModel.SubsectionsDictionary["ВВП"] = (bool) args.NewValue;
		}, true);

		public bool IsBBPChecked
		{
			get { return GetValue<bool>(IsBBPProperty); }
			set { SetValue(IsBBPProperty, value); }
		}

		/// <summary>
		/// Backs IsBPChecked and writes the "ВП" key.
		/// </summary>
		public static readonly PropertyData IsVPProperty = RegisterProperty("IsBPChecked", typeof(bool), () => true, (sender, args) =>
		{
			var viewModel = sender as GimsLeafGroupProviderViewModel;
			if (viewModel == null)
				return;

			viewModel.SubsectionsDictionary["ВП"] = (bool) args.NewValue;
		}, true);

		public bool IsBPChecked
		{
			get { return GetValue<bool>(IsVPProperty); }
			set { SetValue(IsVPProperty, value); }
		}

		public static readonly PropertyData IsMPProperty = RegisterProperty("IsMPChecked", typeof(bool), () => true, (sender, args) =>
		{
			var viewModel = sender as GimsLeafGroupProviderViewModel;
			if (viewModel == null)
				return;

			viewModel.SubsectionsDictionary["МП"] = (bool) args.NewValue;
		}, true);

		public bool IsMPChecked
		{
			get { return GetValue<bool>(IsMPProperty); }
			set { SetValue(IsMPProperty, value); }
		}
		#endregion PropertyDatas

		#region Fields

		/// <summary>
		/// Set only while a master flag updates its child flags.
		/// </summary>
		private bool m_suspendPropertyChanged;

		private ILogger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Sort order for subsection names; a name not in the list gets IndexOf -1 and sorts before
		/// all listed ones, and OrderBy keeps the source order among ties.
		/// </summary>
		protected IList<string> KeyOrderList = new List<string> {"ММС", "МПС", "Г", "СОК", "ВВП", "ВП", "МП"};
		/// <summary>
		/// Sort order for section names, used the same way as KeyOrderList.
		/// </summary>
		protected IList<string> SectionKeyOrderList = new List<string> {"Тип судна", "Район плавания"};
		#endregion Fields

		#region Methods
		protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
		{
			Logger.Trace("OnPropertyChanged");

			base.OnPropertyChanged(e);

			// Child flags changed by a master flag are skipped here.
			if (m_suspendPropertyChanged)
			{
				Logger.Trace("OnPropertyChanged Ended");
				return;
			}

			// Ticket and topic changes only refill questions through their own callbacks and do
			// not rebuild the group list.
			if (e.PropertyName == UserTicketProperty.Name || e.PropertyName == SelectedTopicProperty.Name)
			{
				Logger.Trace("OnPropertyChanged Ended");
				return;
			}

			// Clearing and refilling under suspended notifications keeps the intermediate empty
			// state from reaching bound views.
			using(LeafGroupCollection.SuspendChangeNotifications())
			{
				LeafGroupCollection.Clear();
				_gimsCatalogizer
					.GetSections()
					.OrderBy(o => SectionKeyOrderList.IndexOf(o.Name))
					.ForEach(section =>
						{
							// For one section: keep checked subsections, order them by
							// KeyOrderList, and flatten their themes; e.g. checked Г and ММС yield
							// ММС's themes, then Г's.
							var leafGroups = _gimsCatalogizer
								.GetSubsections(section.StableId)
								.Where(s => SubsectionsDictionary.ContainsKey(s.Name) && SubsectionsDictionary[s.Name])
								.OrderBy(o => KeyOrderList.IndexOf((string) o.Name))
								.SelectMany(subsection =>
								{
									Logger.Debug(subsection.Name);
									return _gimsCatalogizer.GetThemes(subsection.StableId);
								});
							LeafGroupCollection.AddItems(leafGroups);
						});
			}

			// The same section and subsection filtering and order as above, but collecting
			// subsection StableIds instead of themes.
			var newSubsections = _gimsCatalogizer
				.GetSections()
				.OrderBy(o => SectionKeyOrderList.IndexOf(o.Name))
				.SelectMany(section =>
				_gimsCatalogizer
					.GetSubsections(section.StableId)
					.Where(s => SubsectionsDictionary.ContainsKey(s.Name) && SubsectionsDictionary[s.Name])
					.OrderBy(o => KeyOrderList.IndexOf((string) o.Name)).Select(subsection => subsection.StableId))
					.ToList();

			_userTicketControlModel.Subsections = newSubsections;

			// Outdated groups are taken from every outdated section without the checkbox filter.
			var outdatedSubsections = _gimsCatalogizer
				.GetOutdatedSections()
				.OrderBy(o => SectionKeyOrderList.IndexOf(o.Name))
				.SelectMany(section =>
					section.ChildGroups).ToList();

			_userTicketControlModel.OutdatedSubsections = outdatedSubsections;

			Logger.Trace("OnPropertyChanged Ended");
		}
		#endregion Methods
	}
}
