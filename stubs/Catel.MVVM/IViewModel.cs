// Stand-in for Catel.MVVM 4 (not served), without WPF: IViewModel.
using System.ComponentModel;
using System.Threading.Tasks;

namespace Catel.MVVM
{
    public interface IViewModel : INotifyPropertyChanged
    {
        string Title { get; }
        Task<bool> SaveViewModelAsync();
        Task<bool> CancelViewModelAsync();
        Task CloseViewModelAsync(bool? result);
    }
}
