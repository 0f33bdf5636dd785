// Stand-in for the maker's Dorleria.Toolkit.WPF (not public): IViewModelContainer<T>, a view that holds its view model.

namespace Dorleria.Toolkit.WPF.MVVM
{
    public interface IViewModelContainer<T>
    {
        T ViewModel { get; set; }
    }
}
