namespace Dorleria.NetExam.Wrappers
{
    using Dorleria.NetExam.ViewModels;
    using Dorleria.Toolkit.WPF.Controls.Behaviors;

    /// <summary>
    /// Closes the generic ListBoxSelectionBehavior over QuestionViewModel as a non-generic subclass
    /// with no members.
    /// </summary>
    public class ListBoxSelectionBehaviorQuestionViewModelWrapper : ListBoxSelectionBehavior<QuestionViewModel> 
    {
    }
}
