/*
 * Inspector page view model that exposes one TestControlViewModel, built once at construction by
 * Catel's TypeFactory with its dependencies resolved automatically.
 */
namespace Dorleria.NetExam.ViewModels
{
    using Catel.IoC;
    using Catel.MVVM;

    public class InspectorPageViewModel : ViewModelBase
    {
        #region Свойства

        public override string Title => "InspectorPage view model.";

        /// <summary>
        /// Модель Вьюмодели управления экзаменом
        /// </summary>
        public TestControlViewModel TestControlViewModel { get; } =
            TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<TestControlViewModel>();

        #endregion
    }
}
