// Stand-in for Catel.MVVM 4 (not served): ActionTask.
using System;

namespace Catel.MVVM.Tasks
{
    public class ActionTask : ITask
    {
        private readonly Action<ITaskProgressTracker> _action;

        public ActionTask(string name, Action<ITaskProgressTracker> action)
        {
            Name = name;
            _action = action;
        }

        public string Name { get; }

        public void Execute(ITaskProgressTracker tracker) => _action(tracker);
    }
}
