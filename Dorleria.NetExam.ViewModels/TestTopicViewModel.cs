/*
 * Catel view model that wraps the LeafGroup topic given to its constructor and exposes it as a
 * registered Catel property that only this class can set.
 */
namespace Dorleria.NetExam.ViewModels
{
    using Catel.Data;
    using Catel.MVVM;

    using RalveVex.SharedDTO;

    public class TestTopicViewModel : ViewModelBase
    {
        public TestTopicViewModel(LeafGroup topic)
        {
            Topic = topic;
        }

        public static readonly PropertyData TopicProperty = RegisterProperty(nameof(Topic), typeof(LeafGroup));

        public LeafGroup Topic
        {
            get { return GetValue<LeafGroup>(TopicProperty); }
            private set { SetValue(TopicProperty, value); }
        }
    }
}
