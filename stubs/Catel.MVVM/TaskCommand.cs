// Stand-in for Catel.MVVM 4 (not served), without WPF: TaskCommand.
using System;
using System.Threading.Tasks;

namespace Catel.MVVM
{
    public class TaskCommand : Command
    {
        /// <summary>Execute starts the task and returns without waiting for it.</summary>
        public TaskCommand(Func<Task> execute, Func<bool> canExecute = null, object tag = null)
            : base(() => execute(), canExecute, tag)
        {
        }
    }
}
