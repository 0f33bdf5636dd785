// Stand-in for Catel.MVVM 4 (not served), without WPF: IDispatcherService.
using System;

namespace Catel.Services
{
    public interface IDispatcherService
    {
        void Invoke(Action action);
    }
}
