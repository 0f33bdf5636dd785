// Stand-in for Catel.MVVM 4 (not served), without WPF: TaskCommand.
using System;
using System.Threading.Tasks;

namespace Catel.MVVM
{
    public class TaskCommand : Command
    {
        private readonly Func<Task> _execute;

        /// <summary>Execute starts the task and returns without waiting for it; ExecuteAsync waits for it.</summary>
        public TaskCommand(Func<Task> execute, Func<bool> canExecute = null, object tag = null)
            : base(() => execute(), canExecute, tag)
        {
            _execute = execute;
        }

        public Task ExecuteAsync() => CanExecute() ? _execute() : Task.FromResult(0);
    }
}
