// Stand-in for Catel.MVVM 4 (not served): ITaskProgressTracker.

namespace Catel.MVVM.Tasks
{
    public interface ITaskProgressTracker
    {
        void UpdateStatus(ITask task, string message);
    }
}
