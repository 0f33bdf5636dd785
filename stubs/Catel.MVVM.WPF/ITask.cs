// Stand-in for Catel.MVVM 4 (not served): ITask, a step of the bootstrapper.

namespace Catel.MVVM.Tasks
{
    public interface ITask
    {
        string Name { get; }

        void Execute(ITaskProgressTracker tracker);
    }
}
