// Stand-in for Catel.MVVM 4 (not served), without WPF: IOpenFileService.

namespace Catel.Services
{
    public interface IOpenFileService : IFileSupport
    {
        bool IsMultiSelect { get; set; }
    }
}
