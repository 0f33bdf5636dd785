/*
 * Drives the instructor's test editor: the instructor picks a topic, its questions appear as
 * QuestionViewModel rows, and a checked subset is appended to the test being edited. Saving writes
 * the ticket through IUserTicketDbService. Three Catel property-change handlers keep
 * SelectedTopic, SelectedQuestionsToAdd and the tri-state IsSelectAllQuestions in step with one
 * another. Save runs this view model's business rules and then the ticket provider's validation,
 * stopping at the first error. Only then does it copy the question ids into the ticket, persist
 * it, refresh the test list and leave create mode through InstructorPageControlModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catel;
using Catel.Collections;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.Localization;
using RalveVex.SharedDTO;
using NLog;

namespace Dorleria.NetExam.ViewModels
{
    /// <summary>
    /// Editing state lives partly here and partly in TestEditorControlModel, which is registered as
    /// the Catel model so that properties marked ViewModelToModel read and write through to it.
    /// </summary>
    public class TestEditorViewModel : ViewModelBase
    {
        #region Поля
        /// <summary>
        /// One logger is shared by all instances and traces the commands.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// These dependencies are used by the commands and validation and are assigned only in the
        /// constructor.
        /// </summary>
        private readonly TestListControlModel _testListControlModel;
        private readonly InstructorPageControlModel _instructorPageControlModel;
        private readonly IMsgWindowService _msgWindowService;
        private readonly IUserTicketDbService _userTicketDbService;
        private readonly ILocalizationService _localizationService;
        private readonly TestControlModel _testControlModel;
        private readonly IProductConfiguration _productConfiguration;
        #endregion

        public TestEditorViewModel(TestEditorControlModel testEditorControlModel,
                                   TestListControlModel testListControlModel,
                                   InstructorPageControlModel instructorPageControlModel,
                                   EditorUserTicketProviderViewModelBase editorUserTicketProviderViewModelBase,
                                   CaptionEditorQuestionsViewModelBase captionQuestionListViewModel,
                                   IMsgWindowService msgWindowService,
                                   IUserTicketDbService userTicketDbService,
                                   ILocalizationService localizationService,
                                   TestControlModel testControlModel,
                                   IProductConfiguration productConfiguration)
        {
            TestEditorControlModel = testEditorControlModel;
            _testListControlModel = testListControlModel;
            _instructorPageControlModel = instructorPageControlModel;
            _msgWindowService = msgWindowService;
            _userTicketDbService = userTicketDbService;
            _localizationService = localizationService;
            _testControlModel = testControlModel;
            _productConfiguration = productConfiguration;
            EditorUserTicketViewModel = editorUserTicketProviderViewModelBase;
            CaptionQuestionListViewModel = captionQuestionListViewModel;
            // Catel's TypeFactory builds ActiveQuestionList: the edited control model is passed
            // explicitly and any further constructor parameters of TestQuestionListViewModel are
            // resolved from the service locator. ValidateBusinessRules counts this object's
            // questions.
            ActiveQuestionList = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<TestQuestionListViewModel>(testEditorControlModel);
        }

        #region Свойства
        public Guid Id
        {
            get { return GetValue<Guid>(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        public static readonly PropertyData IdProperty = RegisterProperty("Id", typeof(Guid));

        public string Name
        {
            get { return GetValue<string>(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public static readonly PropertyData NameProperty = RegisterProperty(nameof(Name), typeof(string));

        public FastObservableCollection<QuestionViewModel> QuestionList
        {
            get { return GetValue<FastObservableCollection<QuestionViewModel>>(QuestionListProperty); }
            set { SetValue(QuestionListProperty, value); }
        }

        /// <summary>
        /// The default factory gives each instance its own empty collection, so the topic handler
        /// can call ReplaceRange or Clear on it without a null check.
        /// </summary>
        public static readonly PropertyData QuestionListProperty = RegisterProperty("QuestionList", typeof(FastObservableCollection<QuestionViewModel>), () => new FastObservableCollection<QuestionViewModel>());

        public IList<QuestionViewModel> SelectedQuestionsToAdd
        {
            get { return GetValue<IList<QuestionViewModel>>(SelectedQuestionsToAddProperty); }
            set { SetValue(SelectedQuestionsToAddProperty, value); }
        }

        /// <summary>
        /// Runs when the selection list is replaced through the setter, not when items change
        /// inside the same list, and derives the header check box. A null selection gives false, a
        /// count that differs from QuestionList gives null (partial), and equal counts give true;
        /// for example 3 of 5 rows selected gives null, while 5 of 5 gives true.
        /// </summary>
        public static readonly PropertyData SelectedQuestionsToAddProperty = RegisterProperty("SelectedQuestionsToAdd", typeof(IList<QuestionViewModel>), () => new List<QuestionViewModel>(), (sender, args) =>
        {
            if (!(sender is TestEditorViewModel testEditorVm))
            {
                return;
            }

            if (testEditorVm.SelectedQuestionsToAdd == null)
            {
                testEditorVm.IsSelectAllQuestions = false;
                return;
            }

            // An empty selection against an empty QuestionList counts as equal and falls through
            // to true.
            if (testEditorVm.QuestionList?.Count != testEditorVm.SelectedQuestionsToAdd?.Count)
            {
                testEditorVm.IsSelectAllQuestions = null;
                return;
            }

            if (testEditorVm.QuestionList.Count == testEditorVm.SelectedQuestionsToAdd.Count)
            {
                testEditorVm.IsSelectAllQuestions = true;
            }
        });

        /// <summary>
        /// The value is mirrored to the SelectedTopic property of the model registered as
        /// "TestEditorControlModel".
        /// </summary>
        [ViewModelToModel("TestEditorControlModel")]
        public LeafGroup SelectedTopic
        {
            get { return GetValue<LeafGroup>(SelectedTopicProperty); }
            set { SetValue(SelectedTopicProperty, value); }
        }

        /// <summary>
        /// On a new topic, this rebuilds QuestionList from the topic's questions via the ticket
        /// provider, or clears it when the topic is null. In either case the selection is reset
        /// afterwards.
        /// </summary>
        public static readonly PropertyData SelectedTopicProperty = RegisterProperty("SelectedTopic", typeof(LeafGroup), null, (sender, args) =>
        {
            if (!(sender is TestEditorViewModel testEditorVm))
            {
                return;
            }

            var selectedTopic = (LeafGroup)args.NewValue;
            if (selectedTopic != null)
            {
                var questionsList = testEditorVm.EditorUserTicketViewModel.GetQuestionsList(selectedTopic.QuestionList).ToList();
                // Notifications are suspended, so the view receives one collection change for the
                // whole replacement instead of one per row.
                using (testEditorVm.QuestionList.SuspendChangeNotifications())
                {
                    // Rows are numbered from 1 by their position in the fetched list, so the third
                    // question gets number 3. Every row is created with true as its third
                    // argument.
                    testEditorVm.QuestionList.ReplaceRange(questionsList.Select(question =>
                        TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<QuestionViewModel>(question, questionsList.IndexOf(question) + 1, true)));
                }
            }
            else
            {
                testEditorVm.QuestionList.Clear();
            }

            // Setting null re-enters the SelectedQuestionsToAdd handler, which sets
            // IsSelectAllQuestions to false, so the header check box is unchecked after every
            // topic change.
            testEditorVm.SelectedQuestionsToAdd = null;
        });

        public CaptionEditorQuestionsViewModelBase CaptionQuestionListViewModel
        {
            get => GetValue<CaptionEditorQuestionsViewModelBase>(CaptionEditorQuestionsViewModelBaseProperty);
            set => SetValue(CaptionEditorQuestionsViewModelBaseProperty, value);
        }

        public static readonly PropertyData CaptionEditorQuestionsViewModelBaseProperty = RegisterProperty("CaptionEditorQuestionsViewModelBase", typeof(CaptionEditorQuestionsViewModelBase));

        public EditorUserTicketProviderViewModelBase EditorUserTicketViewModel
        {
            get => GetValue<EditorUserTicketProviderViewModelBase>(EditorUserTicketProviderViewModelBaseProperty);
            set => SetValue(EditorUserTicketProviderViewModelBaseProperty, value);
        }

        public static readonly PropertyData EditorUserTicketProviderViewModelBaseProperty = RegisterProperty("EditorUserTicketProviderViewModelBase", typeof(EditorUserTicketProviderViewModelBase));

        public TestQuestionListViewModel ActiveQuestionList
        {
            get => GetValue<TestQuestionListViewModel>(TestQuestionListViewModelProperty);
            set => SetValue(TestQuestionListViewModelProperty, value);
        }

        public static readonly PropertyData TestQuestionListViewModelProperty = RegisterProperty("ActiveQuestionList", typeof(TestQuestionListViewModel));

        public bool? IsSelectAllQuestions
        {
            get => GetValue<bool?>(IsSelectAllQuestionsProperty);
            set => SetValue(IsSelectAllQuestionsProperty, value);
        }

        /// <summary>
        /// Reacts to the header check box: true selects every row, false clears the selection to
        /// null, and null, the partial state set by the selection handler, leaves the selection
        /// untouched so the two handlers do not undo each other.
        /// </summary>
        public static readonly PropertyData IsSelectAllQuestionsProperty = RegisterProperty("IsSelectAllQuestions", typeof(bool?), false, (sender, args) =>
        {
            if (!(sender is TestEditorViewModel testEditorVm))
            {
                return;
            }

            var isSelectAll = (bool?)args.NewValue;
            if (!isSelectAll.HasValue)
            {
                return;
            }

            // ToList copies the rows, so later changes to QuestionList do not alter this
            // selection. The assignment re-enters the selection handler, which computes true again
            // because the counts are equal.
            testEditorVm.SelectedQuestionsToAdd = isSelectAll.Value ? testEditorVm.QuestionList.ToList() : null;
        });

        /// <summary>
        /// [Model] makes Catel treat this object as the target of the ViewModelToModel mappings.
        /// The private setter means it is assigned only in the constructor.
        /// </summary>
        [Model]
        public TestEditorControlModel TestEditorControlModel
        {
            get { return GetValue<TestEditorControlModel>(TestListControlModelProperty); }
            private set { SetValue(TestListControlModelProperty, value); }
        }

        public static readonly PropertyData TestListControlModelProperty = RegisterProperty("TestEditorControlModel", typeof(TestEditorControlModel));
        #endregion

        #region Команды

        #region SaveTestCommand
        /// <summary>
        /// The command is created on first access and cached in _saveTestCommand.
        /// </summary>
        public Command SaveTestCommand => _saveTestCommand ?? (_saveTestCommand = new Command(SaveTest));

        private Command _saveTestCommand;

        private void SaveTest()
        {
            Logger.Info("Сохранить тест");

            // Validate(true) forces a full revalidation. This view model's rules (question count,
            // empty test, assigned test) are checked before the ticket fields, and only the first
            // error's message is shown.
            Validate(true);
            if (this.GetValidationContext().HasErrors)
            {
                var firstValidationResult = this.GetValidationContext().GetErrors().First();
                _msgWindowService.Show(firstValidationResult.Message, "");
                return;
            }

            EditorUserTicketViewModel.Validate(true);
            if (EditorUserTicketViewModel.GetValidationContext().HasErrors)
            {
                var firstValidationResult = EditorUserTicketViewModel.GetValidationContext().GetErrors().First();
                // Field errors move focus to the offending input on the ticket provider;
                // business-rule errors only show the message.
                if (firstValidationResult is FieldValidationResult fieldValidationResult)
                {
                    EditorUserTicketViewModel.Focus(fieldValidationResult.PropertyName);
                }

                _msgWindowService.Show(firstValidationResult.Message, "");
                return;
            }

            // UpdateMappings runs before the ticket is read for saving. Question ids are taken in
            // QuestionsCollection order, so the saved ticket lists them in the order the editor
            // shows.
            EditorUserTicketViewModel.UpdateMappings();
            TestEditorControlModel.SetUserTicketQuestions(TestEditorControlModel.QuestionsCollection.Select(s => s.Id).ToList());
            _userTicketDbService.Save(TestEditorControlModel.UserTicket);
            // After a successful save, the test list is refreshed and IsCreateTestMode is cleared,
            // the same flag CancelEdit clears.
            _testListControlModel.UpdateUserTicket();
            _instructorPageControlModel.IsCreateTestMode = false;
        }
        #endregion
        #region CancelEditCommand
        /// <summary>
        /// Cancel only switches IsCreateTestMode off, without saving; CanCancelEdit always returns
        /// true.
        /// </summary>
        public Command CancelEditCommand => _cancelEditCommand ?? (_cancelEditCommand = new Command(CancelEdit, CanCancelEdit));

        private Command _cancelEditCommand;

        private void CancelEdit()
        {
            _instructorPageControlModel.IsCreateTestMode = false;
        }

        private bool CanCancelEdit()
        {
            return true;
        }

        #endregion
        #region AddQuestionsToTestCommand
        public Command AddQuestionsToTestCommand => _addQuestionsToTestCommand ?? (_addQuestionsToTestCommand = new Command(AddQuestionsToTest, CanAddQuestionsToTest));

        private Command _addQuestionsToTestCommand;

        /// <summary>
        /// Appends each selected row in selection order and keeps QuestionsCount equal to the
        /// collection size for bindings.
        /// </summary>
        private void AddQuestionsToTest()
        {
            Logger.Info("Добавить вопросы в тест");
            using (TestEditorControlModel.QuestionsCollection.SuspendChangeNotifications())
            {
                // SelectedQuestionsToAdd is not cleared afterwards, so the same rows stay selected
                // in the topic list.
                TestEditorControlModel.QuestionsCollection.AddRange(SelectedQuestionsToAdd.Cast<QuestionViewModel>());
                TestEditorControlModel.QuestionsCount = TestEditorControlModel.QuestionsCollection.Count;
            }
        }

        private bool CanAddQuestionsToTest()
        {
            // A null selection gives null > 0, which is false, so the command is disabled both for
            // a null list and for an empty one.
            return SelectedQuestionsToAdd?.Count > 0;
        }

        #endregion
        #region RemoveQuestionFromTestCommand
        public Command<QuestionViewModel> RemoveQuestionFromTestCommand => _removeQuestionFromTestCommand ?? (_removeQuestionFromTestCommand = new Command<QuestionViewModel>(RemoveQuestionFromTest));

        private Command<QuestionViewModel> _removeQuestionFromTestCommand;

        /// <summary>
        /// question must not be null, because its Id is logged before removal. QuestionsCount is
        /// recomputed after the row is removed.
        /// </summary>
        private void RemoveQuestionFromTest(QuestionViewModel question)
        {
            Logger.Info("RemoveQuestionFromTest");

            Logger.Debug("RemoveQuestionFromTest UserTicket = {0} Quetion = {1}", 
                TestEditorControlModel.UserTicket.Id, question.Id);

            TestEditorControlModel.QuestionsCollection.Remove(question);
            TestEditorControlModel.QuestionsCount = TestEditorControlModel.QuestionsCollection.Count;
        }
        #endregion

        #endregion

        /// <summary>
        /// Adds errors for three rules and skips them all while any dependency or the ticket is
        /// null. For example, with MaxQuestionCountInTest at 30, 31 questions give the count error,
        /// and 0 questions give the empty-test error.
        /// </summary>
        protected override void ValidateBusinessRules(List<IBusinessRuleValidationResult> validationResults)
        {
            if (_localizationService == null || ActiveQuestionList == null || _testControlModel == null || TestEditorControlModel == null || TestEditorControlModel.UserTicket == null)
            {
                return;
            }

            if (ActiveQuestionList.QuestionsCollection.Count() > _productConfiguration.MaxQuestionCountInTest)
            {
                validationResults.Add(BusinessRuleValidationResult.CreateError(_localizationService.GetValueOrDefault(
                    "TestListViewModel.AllowQuestionCount",
                    $"Допустимое количество вопросов в тесте не может превышать {_productConfiguration.MaxQuestionCountInTest}.")));
            }

            if (!ActiveQuestionList.QuestionsCollection.Any())
            {
                validationResults.Add(BusinessRuleValidationResult.CreateError(
                    _localizationService.GetValueOrDefault("TestListViewModel.NoQuestionsInTest",
                        "В тесте отсутствуют вопросы.")));
            }

            // The test counts as assigned when any entry in TestList has client settings that
            // report this ticket's id as assigned; entries without settings are skipped.
            if (_testControlModel.TestList != null && _testControlModel.TestList.Any(t => t.ClientTestSettingsModel != null && t.ClientTestSettingsModel.IsTestAssigned(TestEditorControlModel.UserTicket.Id)))
            {
                validationResults.Add(BusinessRuleValidationResult.CreateError(_localizationService.GetValueOrDefault("TestListControl.DontEditTicketAssigned",
                        "Нельзя редактировать тест, назначенный курсанту."),
                    _localizationService.GetValueOrDefault("TestListControl.EditTest", "Редактирование теста")));
            }

            base.ValidateBusinessRules(validationResults);
        }
    }
}
