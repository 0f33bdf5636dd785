using Catel.Collections;
using Catel.Data;
using Catel.MVVM;
using Dorleria.NetExam.Models;
using NetExam.DataAccess.DB.Data;
using RalveVex.SharedDTO;

namespace Dorleria.NetExam.ViewModels
{
    public class CaptionEditorQuestionsViewModelBase : ViewModelBase
    {
        private Command _questionUpCommand;

        private Command _questionDownCommand;

        public CaptionEditorQuestionsViewModelBase(TestEditorControlModel testEditorControlModel)
        {
            TestEditorControlModel = testEditorControlModel;
        }

        #region Properties

        #region Name

        /// <summary>
        /// Gets or sets the value of the <see cref="Name" /> property. This is a view model property.
        /// </summary>
        [ViewModelToModel(nameof(TestEditorControlModel))]
        public string Name
        {
            get { return GetValue<string>(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        /// <summary>
        /// Register the Name property so it is known in the class.
        /// </summary>
        public static readonly PropertyData NameProperty = RegisterProperty(nameof(Name), typeof(string));
        #endregion

        #region SelectedTopic

        /// <summary>
        /// Gets or sets the value of the <see cref="SelectedTopic" /> property. This is a view model property.
        /// </summary>
        [ViewModelToModel(nameof(TestEditorControlModel))]
        public LeafGroup SelectedTopic
        {
            get { return GetValue<LeafGroup>(SelectedTopicProperty); }
            set { SetValue(SelectedTopicProperty, value); }
        }

        /// <summary>
        /// Register the SelectedTopic property so it is known in the class.
        /// </summary>
        public static readonly PropertyData SelectedTopicProperty = RegisterProperty(nameof(SelectedTopic), typeof(LeafGroup));
        #endregion

        #region UserTicket

        /// <summary>
        /// Gets or sets the value of the <see cref="UserTicket" /> property. This is a view model property.
        /// </summary>
        [ViewModelToModel(nameof(TestEditorControlModel))]
        public GimsUserTicket UserTicket
        {
            get { return GetValue<GimsUserTicket>(UserTicketProperty); }
            set { SetValue(UserTicketProperty, value); }
        }

        /// <summary>
        /// Register the UserTicket property so it is known in the class.
        /// </summary>
        public static readonly PropertyData UserTicketProperty = RegisterProperty(nameof(UserTicket), typeof(GimsUserTicket));
        #endregion

        #region QuestionsCount

        /// <summary>
        /// Gets or sets the value of the <see cref="QuestionsCount" /> property. This is a view model property.
        /// </summary>
        [ViewModelToModel(nameof(TestEditorControlModel))]
        public int QuestionsCount
        {
            get { return GetValue<int>(QuestionsCountProperty); }
            set { SetValue(QuestionsCountProperty, value); }
        }

        /// <summary>
        /// Register the QuestionsCount property so it is known in the class.
        /// </summary>
        public static readonly PropertyData QuestionsCountProperty =
            RegisterProperty(nameof(QuestionsCount), typeof(int));
        #endregion

        #region QuestionsCollection

        /// <summary>
        /// Gets or sets the value of the <see cref="QuestionsCollection" /> property. This is a view model property.
        /// </summary>
        [ViewModelToModel(nameof(TestEditorControlModel))]
        public FastObservableCollection<QuestionViewModel> QuestionsCollection
        {
            get { return GetValue<FastObservableCollection<QuestionViewModel>>(QuestionsCollectionProperty); }
            set { SetValue(QuestionsCollectionProperty, value); }
        }

        /// <summary>
        /// Register the QuestionsCollection property so it is known in the class.
        /// </summary>
        public static readonly PropertyData QuestionsCollectionProperty = RegisterProperty(nameof(QuestionsCollection),
            typeof(FastObservableCollection<QuestionViewModel>), () => new FastObservableCollection<QuestionViewModel>());
        #endregion

        #region SelectedQuestion

        /// <summary>
        /// Gets or sets the value of the <see cref="SelectedQuestion" /> property. This is a view model property.
        /// </summary>
        [ViewModelToModel(nameof(TestEditorControlModel))]
        public QuestionViewModel SelectedQuestion
        {
            get { return GetValue<QuestionViewModel>(SelectedQuestionProperty); }
            set { SetValue(SelectedQuestionProperty, value); }
        }

        /// <summary>
        /// Register the SelectedQuestion property so it is known in the class.
        /// </summary>
        public static readonly PropertyData SelectedQuestionProperty =
            RegisterProperty(nameof(SelectedQuestion), typeof(QuestionViewModel));


        #endregion

        #region TestListControlModel

        /// <summary>
        /// Gets or sets the value of the <see cref="TestEditorControlModel" /> property. This is a view model property.
        /// </summary>
        [Model]
        public TestEditorControlModel TestEditorControlModel
        {
            get { return GetValue<TestEditorControlModel>(TestListControlModelProperty); }
            private set { SetValue(TestListControlModelProperty, value); }
        }

        /// <summary>
        /// Register the TestListControlModel property so it is known in the class.
        /// </summary>
        public static readonly PropertyData TestListControlModelProperty =
            RegisterProperty(nameof(TestEditorControlModel), typeof(TestEditorControlModel));
        #endregion

        public Command QuestionUpCommand =>
            _questionUpCommand ?? (_questionUpCommand =
                new Command(QuestionUp, CanQuestionUp));

        private void QuestionUp()
        {
            var questionViewModel = TestEditorControlModel.SelectedQuestion;
            TestEditorControlModel.QuestionsCollection.MoveItemUp(TestEditorControlModel.SelectedQuestion);
            TestEditorControlModel.SelectedQuestion = questionViewModel;
        }

        private bool CanQuestionUp()
        {
            return TestEditorControlModel.SelectedQuestion != null &&
                   TestEditorControlModel.QuestionsCollection.IndexOf(
                       TestEditorControlModel.SelectedQuestion) > 0;
        }

        public Command QuestionDownCommand =>
            _questionDownCommand ?? (_questionDownCommand =
                new Command(QuestionDown, CanQuestionDown));

        private void QuestionDown()
        {
            var questionViewModel = TestEditorControlModel.SelectedQuestion;
            TestEditorControlModel.QuestionsCollection.MoveItemDown(TestEditorControlModel.SelectedQuestion);
            TestEditorControlModel.SelectedQuestion = questionViewModel;
        }

        private bool CanQuestionDown()
        {
            return TestEditorControlModel.SelectedQuestion != null &&
                   TestEditorControlModel.QuestionsCollection.IndexOf(
                       TestEditorControlModel.SelectedQuestion) !=
                   TestEditorControlModel.QuestionsCollection.Count - 1;
        }

        #endregion

        #region Methods

        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        #endregion
    }
}
