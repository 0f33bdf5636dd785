// Stand-in for Catel.MVVM 4 (not served), without WPF: ISaveFileService.

namespace Catel.Services
{
    public interface ISaveFileService : IFileSupport
    {
    }
}
