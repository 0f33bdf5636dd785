/*
 * Presents the instructor's list of tests as three lists (topics, current tests and outdated
 * tests), each mirrored from the editor properties view model as wrapper view models. The
 * constructor fills the three display lists once, then subscribes weakly to the matching source
 * collections so that every later change rebuilds the affected list in full. The three selection
 * properties exclude each other: choosing one clears the other two, and each pushes its underlying
 * object into the shared TestListControlModel, which the nested question list also uses. Commands
 * start a new test in the editor, remove a question after confirmation and delete all outdated
 * tests after confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetExam.DataAccess.DB.Data;
using RalveVex.SharedDTO;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.Localization;
using NLog;
using Catel;
using Catel.Collections;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;

namespace Dorleria.NetExam.ViewModels {
  public class TestListViewModel : ViewModelBase {
    private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// These fields are set only by the public constructor, and only outside design mode; on the
    /// design-time path they stay null.
    /// </summary>
    private readonly InstructorPageControlModel _instructorPageControlModel;
    private readonly TestEditorControlModel _testEditorControlModel;
    private readonly IUserTicketDbService _userTicketDbService;
    private readonly ILocalizationService _localizationService;
    private readonly IMsgWindowService _msgWindowService;

    /// <summary>
    /// Used by the design-time subclass. It sets no services, fills no lists and subscribes to
    /// nothing.
    /// </summary>
    protected TestListViewModel() { }

    public TestListViewModel(
      EditorLeafGroupProviderViewModelBase editorTestPropertiesViewModel,
      InstructorPageControlModel instructorPageControlModel,
      CaptionTestQuestionsViewModelBase captionTestQuestionsViewModel,
      TestListControlModel testListControlModel,
      TestEditorControlModel testEditorControlModel,
      IUserTicketDbService userTicketDbService,
      ILocalizationService localizationService,
      IMsgWindowService msgWindowService) {
      // In the designer the constructor stops here, so no list is filled, no event is subscribed
      // and ActiveQuestionList stays null.
      if (CatelEnvironment.IsInDesignMode)
        return;

      EditorTestPropertiesViewModel = editorTestPropertiesViewModel;
      CaptionTestQuestionsViewModel = captionTestQuestionsViewModel;
      TestListControlModel = testListControlModel;

      _instructorPageControlModel = instructorPageControlModel;
      _testEditorControlModel = testEditorControlModel;
      _userTicketDbService = userTicketDbService;
      _localizationService = localizationService;
      _msgWindowService = msgWindowService;

      // The initial fill has to come before the subscriptions, because the handlers react only to
      // later changes. The update methods read EditorTestPropertiesViewModel, so that property
      // must be assigned first.
      UpdateTopicCollection(this);
      UpdateTicketCollection(this);
      UpdateOutdatedTicketCollection(this);

      // Weak subscriptions let the editor view model's collections raise CollectionChanged without
      // keeping this view model alive. The open-instance handler receives the listening instance
      // as its first argument, which is the model the update methods work on.
      WeakEventListener<TestListViewModel, FastObservableCollection<LeafGroup>, EventArgs>.SubscribeToWeakEvent(this, editorTestPropertiesViewModel.LeafGroupCollection, "CollectionChanged",
        new WeakEventListener<TestListViewModel, FastObservableCollection<LeafGroup>, EventArgs>.OpenInstanceHandler(TopicChangedEvent));
      WeakEventListener<TestListViewModel, FastObservableCollection<GimsUserTicket>, EventArgs>.SubscribeToWeakEvent(this, editorTestPropertiesViewModel.UserTicketCollection, "CollectionChanged",
        new WeakEventListener<TestListViewModel, FastObservableCollection<GimsUserTicket>, EventArgs>.OpenInstanceHandler(TicketChangedEvent));
      WeakEventListener<TestListViewModel, FastObservableCollection<GimsUserTicket>, EventArgs>.SubscribeToWeakEvent(this, editorTestPropertiesViewModel.OutdatedTicketCollection, "CollectionChanged",
        new WeakEventListener<TestListViewModel, FastObservableCollection<GimsUserTicket>, EventArgs>.OpenInstanceHandler(OutdatedTicketChangedEvent));

      // The question list gets the same TestListControlModel instance, so what it shows follows
      // whatever the selection callbacks below push into that model.
      ActiveQuestionList = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<TestQuestionListViewModel>(testListControlModel);
    }

    /// <summary>
    /// Like the other two handlers, this one ignores the event details and rebuilds the whole list
    /// from its source collection.
    /// </summary>
    private void TopicChangedEvent(TestListViewModel model, object sender, EventArgs e) {
      UpdateTopicCollection(model);
    }

    private void TicketChangedEvent(TestListViewModel model, object sender, EventArgs e) {
      UpdateTicketCollection(model);
    }

    private void OutdatedTicketChangedEvent(TestListViewModel model, object sender, EventArgs e) {
      UpdateOutdatedTicketCollection(model);
    }

    public static readonly PropertyData EditorLeafGroupProviderViewModelProperty = RegisterProperty("EditorLeafGroupProviderViewModel", typeof(EditorLeafGroupProviderViewModelBase));
    public static readonly PropertyData CaptionTestQuestionsViewModelProperty = RegisterProperty(nameof(CaptionTestQuestionsViewModel), typeof(CaptionTestQuestionsViewModelBase));
    public static readonly PropertyData TestQuestionListViewModelProperty = RegisterProperty(nameof(ActiveQuestionList), typeof(TestQuestionListViewModel));
    /// <summary>
    /// Each instance gets its own empty collection from the factory, so the update methods can fill
    /// it in place without a null check.
    /// </summary>
    public static readonly PropertyData TopicCollectionProperty = RegisterProperty(nameof(TopicCollection), typeof(FastObservableCollection<TestTopicViewModel>), () => new FastObservableCollection<TestTopicViewModel>());
    public static readonly PropertyData OldVersionCollectionProperty = RegisterProperty(nameof(OutdatedTicketsCollection), typeof(FastObservableCollection<OutdatedTestTicketModel>), () => new FastObservableCollection<OutdatedTestTicketModel>());
    public static readonly PropertyData TicketsCollectionProperty = RegisterProperty(nameof(TicketsCollection), typeof(FastObservableCollection<TestTicketViewModel>), () => new FastObservableCollection<TestTicketViewModel>());
    /// <summary>
    /// A selected topic forwards its Topic, or null, to the control model. A non-null choice then
    /// clears both ticket selections, whose callbacks forward null and return early, so the
    /// clearing does not bounce back. Example: ticket T is selected and the user picks topic P; the
    /// control model gets P.Topic, SelectedTicket becomes null and UserTicket in the control model
    /// becomes null.
    /// </summary>
    public static readonly PropertyData SelectedTopicProperty = RegisterProperty(nameof(SelectedTopic), typeof(TestTopicViewModel), default(TestTopicViewModel), (sender, args) => {
      var model = sender as TestListViewModel;
      if (ReferenceEquals(model, null))
        return;
      var vm = (TestTopicViewModel)args.NewValue;

      model.TestListControlModel.SelectedTopic = vm?.Topic;

      if (ReferenceEquals(vm, null))
        return;

      model.SelectedTicket = null;
      model.SelectedOutdatedTicket = null;
    });
    /// <summary>
    /// This is the same exclusion rule seen from a current test: its UserTicket goes to the control
    /// model, and a non-null choice clears the topic and outdated selections.
    /// </summary>
    public static readonly PropertyData SelectedTicketProperty = RegisterProperty(nameof(SelectedTicket), typeof(TestTicketViewModel), default(TestTicketViewModel), (sender, args) => {
      var model = sender as TestListViewModel;
      if (ReferenceEquals(model, null))
        return;
      var vm = (TestTicketViewModel)args.NewValue;

      model.TestListControlModel.UserTicket = vm?.UserTicket;

      if (ReferenceEquals(vm, null))
        return;

      model.SelectedTopic = null;
      model.SelectedOutdatedTicket = null;
    });

    /// <summary>
    /// An outdated entry writes its UserTicket to SelectedOutdatedTicket on the control model, not
    /// to UserTicket. A non-null choice clears the topic and current-test selections.
    /// </summary>
    public static readonly PropertyData SelectedOutdatedTicketProperty = RegisterProperty(nameof(SelectedOutdatedTicket), typeof(OutdatedTestTicketModel), default(OutdatedTestTicketModel), (sender, args) => {
      var model = sender as TestListViewModel;
      if (ReferenceEquals(model, null))
        return;
      var vm = (OutdatedTestTicketModel)args.NewValue;

      model.TestListControlModel.SelectedOutdatedTicket = vm?.UserTicket;

      if (ReferenceEquals(vm, null))
        return;

      model.SelectedTopic = null;
      model.SelectedTicket = null;
    });
    public EditorLeafGroupProviderViewModelBase EditorTestPropertiesViewModel {
      get { return GetValue<EditorLeafGroupProviderViewModelBase>(EditorLeafGroupProviderViewModelProperty); }
      set { SetValue(EditorLeafGroupProviderViewModelProperty, value); }
    }
    public CaptionTestQuestionsViewModelBase CaptionTestQuestionsViewModel {
      get { return GetValue<CaptionTestQuestionsViewModelBase>(CaptionTestQuestionsViewModelProperty); }
      set { SetValue(CaptionTestQuestionsViewModelProperty, value); }
    }
    public TestQuestionListViewModel ActiveQuestionList {
      get { return GetValue<TestQuestionListViewModel>(TestQuestionListViewModelProperty); }
      set { SetValue(TestQuestionListViewModelProperty, value); }
    }
    public FastObservableCollection<TestTopicViewModel> TopicCollection {
      get { return GetValue<FastObservableCollection<TestTopicViewModel>>(TopicCollectionProperty); }
      set { SetValue(TopicCollectionProperty, value); }
    }
    public FastObservableCollection<OutdatedTestTicketModel> OutdatedTicketsCollection {
      get { return GetValue<FastObservableCollection<OutdatedTestTicketModel>>(OldVersionCollectionProperty); }
      set { SetValue(OldVersionCollectionProperty, value); }
    }
    public FastObservableCollection<TestTicketViewModel> TicketsCollection {
      get { return GetValue<FastObservableCollection<TestTicketViewModel>>(TicketsCollectionProperty); }
      set { SetValue(TicketsCollectionProperty, value); }
    }
    public TestTopicViewModel SelectedTopic {
      get { return GetValue<TestTopicViewModel>(SelectedTopicProperty); }
      set { SetValue(SelectedTopicProperty, value); }
    }
    public TestTicketViewModel SelectedTicket {
      get { return GetValue<TestTicketViewModel>(SelectedTicketProperty); }
      set { SetValue(SelectedTicketProperty, value); }
    }
    public OutdatedTestTicketModel SelectedOutdatedTicket {
      get { return GetValue<OutdatedTestTicketModel>(SelectedOutdatedTicketProperty); }
      set { SetValue(SelectedOutdatedTicketProperty, value); }
    }
    /// <summary>
    /// Marked as the model so that Catel model mappings can refer to it. Its setter is private, so
    /// only the constructor assigns it.
    /// </summary>
    [Model]
    public TestListControlModel TestListControlModel {
      get { return GetValue<TestListControlModel>(TestListControlModelProperty); }
      private set { SetValue(TestListControlModelProperty, value); }
    }
    public static readonly PropertyData TestListControlModelProperty = RegisterProperty(nameof(TestListControlModel), typeof(TestListControlModel));

    private Command _createTestCommand;
    /// <summary>
    /// Commands are created lazily on first access and reused after that.
    /// </summary>
    public Command CreateTestCommand => _createTestCommand ?? (_createTestCommand = new Command(CreateTest));
    /// <summary>
    /// The editor's ticket passes through null before the fresh ticket from NewUserTicket is
    /// assigned, so the new assignment is always a change from null. The instructor page is then
    /// switched into create-test mode.
    /// </summary>
    private void CreateTest() {
      Logger.Info("Создать тест");
      _testEditorControlModel.UserTicket = null;
      _testEditorControlModel.UserTicket = _userTicketDbService.NewUserTicket();
      _instructorPageControlModel.IsCreateTestMode = true;
    }

    private Command<QuestionViewModel> _removeQuestionFromTestCommand;
    public Command<QuestionViewModel> RemoveQuestionFromTestCommand => _removeQuestionFromTestCommand ?? (_removeQuestionFromTestCommand = new Command<QuestionViewModel>(RemoveQuestionFromTest));
    /// <summary>
    /// Any result from Show other than true cancels, including null when no answer is given.
    /// Otherwise the question is removed from the control model by its Id.
    /// </summary>
    private void RemoveQuestionFromTest(QuestionViewModel question) {
      if (_msgWindowService.Show(
        _localizationService.GetValueOrDefault("TestTicketViewModel.RemoveTicket", "Вы действительно хотите удалить вопрос?"),
        _localizationService.GetValueOrDefault("TestTicketViewModel.RemoveTicketCaption", "Удаление вопроса"),
        MsgWindowType.YesNo) != true) return;

      TestListControlModel.RemoveQuestion(question.Id);
    }

    private Command _deleteOutdatedTestsCommand;
    public Command DeleteOutdatedTestsCommand => _deleteOutdatedTestsCommand?? (_deleteOutdatedTestsCommand = new Command(DeleteOutdatedTests));
    private void DeleteOutdatedTests() {
      if (_msgWindowService.Show(
        _localizationService.GetValueOrDefault("TestListViewModel.ReallyDeleteOutdatedTests", "Вы действительно хотите удалить все архивные тесты?"),
        _localizationService.GetValueOrDefault("TestListViewModel.RemoveOutdatedTests", "Удаление тестов"),
        MsgWindowType.YesNo) != true) return;

      // The tickets are copied into a list first. If a removal changes the editor's outdated
      // collection, the handler rebuilds OutdatedTicketsCollection, and the loop is not walking it
      // at that moment.
      foreach (var userTicket in OutdatedTicketsCollection.Select(tick => tick.UserTicket).ToList()) {
        _userTicketDbService.Remove(userTicket);
      }
    }

    /// <summary>
    /// Every wrapper is built before TopicCollection is touched. ReplaceRange then swaps the
    /// contents while notifications are suspended, so bindings see one change instead of one per
    /// item. The old wrapper instances are discarded, not reused.
    /// </summary>
    private void UpdateTopicCollection(TestListViewModel model) {
      var topicCollection = model.EditorTestPropertiesViewModel.LeafGroupCollection.Select(leafGroup => TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<TestTopicViewModel>(leafGroup)).ToList();
      using (model.TopicCollection.SuspendChangeNotifications()) {
        model.TopicCollection.ReplaceRange(topicCollection);
      }
    }

    /// <summary>
    /// This works like the topic rebuild but adds a placeholder. When the editor has no tickets, a
    /// FakeTestTicketViewModel holding a localized message is added, so the list is never empty
    /// after this runs. Example: 3 tickets give 3 entries, and 0 tickets give 1 placeholder entry.
    /// </summary>
    private void UpdateTicketCollection(TestListViewModel model) {
      var testTicketCollection = model.EditorTestPropertiesViewModel.UserTicketCollection
        .Select(userTicket => TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<TestTicketViewModel>(userTicket))
        .ToList();
      using (model.TicketsCollection.SuspendChangeNotifications()) {
        model.TicketsCollection.ReplaceRange(testTicketCollection);
        if (!model.TicketsCollection.Any())
          model.TicketsCollection.Add(TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<FakeTestTicketViewModel>(model._localizationService.GetValueOrDefault("TestListViewModel.YouHaveNotAnyTests", "Вы еще не создали ни одного теста")));
      }
    }

    /// <summary>
    /// Outdated tests are rebuilt the same way, with no placeholder. DeleteOutdatedTests takes its
    /// tickets from the list this fills.
    /// </summary>
    private void UpdateOutdatedTicketCollection(TestListViewModel model) {
      var outdatedTicketCollection =
      model.EditorTestPropertiesViewModel.OutdatedTicketCollection
        .Select(outdatedTicket => TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<OutdatedTestTicketModel>(outdatedTicket))
        .ToList();
      using (model.OutdatedTicketsCollection.SuspendChangeNotifications()) {
        model.OutdatedTicketsCollection.ReplaceRange(outdatedTicketCollection);
      }
    }
  }

  /// <summary>
  /// Uses the protected parameterless constructor, so every property and service is left unset.
  /// </summary>
  public class DesignTimeTestListViewModel : TestListViewModel { }
}
