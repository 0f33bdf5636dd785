// Stand-in for Catel.MVVM 4 (not served), without WPF: ICatelCommand.
using System.Windows.Input;

namespace Catel.MVVM
{
    public interface ICatelCommand : ICommand
    {
        object Tag { get; }
        void RaiseCanExecuteChanged();
    }
}
