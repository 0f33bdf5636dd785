using Catel.Data;
using Catel.MVVM;
using Dorleria.NetExam.Models;
using RalveVex.SharedDTO;

namespace Dorleria.NetExam.ViewModels
{
    public class CaptionTestQuestionsViewModelBase : ViewModelBase
    {
        public CaptionTestQuestionsViewModelBase(TestListControlModel testListControlModel)
        {
            TestListControlModel = testListControlModel;
        }

        #region Properties

        #region Topic

        /// <summary>
        /// Gets or sets the value of the <see cref="Topic" /> property. This is a view model property.
        /// </summary>
        [ViewModelToModel(nameof(TestListControlModel), nameof(TestListControlModel.Name))]
        public string Topic
        {
            get { return GetValue<string>(TopicProperty); }
            set { SetValue(TopicProperty, value); }
        }

        /// <summary>
        /// Register the Topic property so it is known in the class.
        /// </summary>
        public static readonly PropertyData TopicProperty = RegisterProperty(nameof(Topic), typeof(string));
        #endregion

        #region QuestionsCount

        /// <summary>
        /// Gets or sets the value of the <see cref="QuestionsCount" /> property. This is a view model property.
        /// </summary>
        [ViewModelToModel(nameof(TestListControlModel))]
        public int QuestionsCount
        {
            get { return GetValue<int>(QuestionsCountProperty); }
            set { SetValue(QuestionsCountProperty, value); }
        }

        /// <summary>
        /// Register the QuestionsCount property so it is known in the class.
        /// </summary>
        public static readonly PropertyData QuestionsCountProperty = RegisterProperty(nameof(QuestionsCount), typeof(int));
        #endregion

        #region Topic
        
        /// <summary>
        /// Gets or sets the value of the <see cref="SelectedTopic" /> property. This is a view model property.
        /// </summary>
        [ViewModelToModel(nameof(TestListControlModel))]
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
        [ViewModelToModel(nameof(TestListControlModel))]
        public UserTicket UserTicket
        {
            get { return GetValue<UserTicket>(UserTicketProperty); }
            set { SetValue(UserTicketProperty, value); }
        }

        /// <summary>
        /// Register the UserTicket property so it is known in the class.
        /// </summary>
        public static readonly PropertyData UserTicketProperty = RegisterProperty(nameof(UserTicket), typeof(UserTicket));
        #endregion

        #region SelectedOutdatedTicket
        /// <summary>
        /// Gets or sets the value of the <see cref="SelectedOutdatedTicket" /> property. This is a view model property.
        /// </summary>
        [ViewModelToModel(nameof(TestListControlModel))]
        public UserTicket SelectedOutdatedTicket
        {
            get { return GetValue<UserTicket>(SelectedOutdatedTicketProperty); }
            set { SetValue(SelectedOutdatedTicketProperty, value); }
        }

        /// <summary>
        /// Register the SelectedOutdatedTicket property so it is known in the class.
        /// </summary>
        public static readonly PropertyData SelectedOutdatedTicketProperty =
            RegisterProperty(nameof(SelectedOutdatedTicket), typeof(UserTicket));
        #endregion

        #region TestListControlModel

        /// <summary>
        /// Gets or sets the value of the <see cref="TestListControlModel" /> property. This is a view model property.
        /// </summary>
        [Model] // the TestListControlModel is a known model (and not defined here)
        public TestListControlModel TestListControlModel
        {
            get { return GetValue<TestListControlModel>(TestListControlModelProperty); }
            private set { SetValue(TestListControlModelProperty, value); }
        }

        /// <summary>
        /// Register the TestListControlModel property so it is known in the class.
        /// </summary>
        public static readonly PropertyData TestListControlModelProperty =
            RegisterProperty(nameof(TestListControlModel), typeof(TestListControlModel));
        #endregion

        #endregion
    }
}
