namespace Dorleria.NetExam.ViewModels
{
    using Catel.MVVM;

    public class InspectorPageViewModel : ViewModelBase
    {
        #region Свойства

        public override string Title => "InspectorPage view model.";

        #endregion
    }
}
