// Stand-in for Catel.MVVM 4 (not served), without WPF: ViewModelExtensions.
using System.Threading.Tasks;

namespace Catel.MVVM
{
    public static class ViewModelExtensions
    {
        public static async Task<bool> SaveAndCloseViewModelAsync(this IViewModel viewModel)
        {
            var saved = await viewModel.SaveViewModelAsync();
            if (saved) await viewModel.CloseViewModelAsync(true);
            return saved;
        }
    }
}
