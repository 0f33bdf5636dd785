// Stand-in for Catel.MVVM 4 (not served), without WPF: IRelationalViewModel.
namespace Catel.MVVM
{
    public interface IRelationalViewModel : IViewModel
    {
        void RegisterChildViewModel(IViewModel childViewModel);
    }
}
