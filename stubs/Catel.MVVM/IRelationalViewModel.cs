// Stand-in for Catel.MVVM 4 (not served), without WPF: IRelationalViewModel.
namespace Catel.MVVM
{
    public interface IRelationalViewModel : IViewModel
    {
        IViewModel ParentViewModel { get; }
        void SetParentViewModel(IViewModel parentViewModel);
        void RegisterChildViewModel(IViewModel childViewModel);
        void UnregisterChildViewModel(IViewModel childViewModel);
    }
}
