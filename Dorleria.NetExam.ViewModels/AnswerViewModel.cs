namespace Dorleria.NetExam.ViewModels
{
    using Catel.Data;
    using Catel.MVVM;

    using SharedNetExam.WCF;

    public class AnswerViewModel : ViewModelBase
    {
        public AnswerViewModel(AnswerContract answer)
        {
            Answer = answer;
        }

        public static readonly PropertyData AnswerProperty = RegisterProperty(nameof(Answer), typeof(AnswerContract));

        public AnswerContract Answer
        {
            get { return GetValue<AnswerContract>(AnswerProperty); }
            private set { SetValue(AnswerProperty, value); }
        }
    }
}
