namespace Dorleria.NetExam.Wrappers
{
    using Dorleria.Toolkit.WPF.Controls.Behaviors;
    using RalveVex.SharedDTO;

    /// <summary>
    /// Closes the generic ListBoxSelectionBehavior over Group as a non-generic subclass.
    /// </summary>
    public class ListBoxSelectionBehaviorGroupWrapper : ListBoxSelectionBehavior<Group>
    {
    }
}
