// Stand-in for Catel.MVVM's commands: Command, Command<T> and TaskCommand run their delegates when their
// can-execute delegate allows it. (No WPF here: CanExecuteChanged is raised by RaiseCanExecuteChanged only.)
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Catel.MVVM
{
    public interface ICatelCommand : ICommand
    {
        object Tag { get; }
        void RaiseCanExecuteChanged();
    }

    public class Command<TExecuteParameter> : ICatelCommand
    {
        private readonly Action<TExecuteParameter> _execute;
        private readonly Func<TExecuteParameter, bool> _canExecute;

        public Command(Action<TExecuteParameter> execute, Func<TExecuteParameter, bool> canExecute = null, object tag = null)
        {
            _execute = execute; _canExecute = canExecute; Tag = tag;
        }

        public object Tag { get; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(TExecuteParameter parameter) => _canExecute?.Invoke(parameter) ?? true;

        public void Execute(TExecuteParameter parameter)
        {
            if (CanExecute(parameter)) _execute(parameter);
        }

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter is TExecuteParameter p ? p : default);

        void ICommand.Execute(object parameter) => Execute(parameter is TExecuteParameter p ? p : default);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class Command : Command<object>
    {
        public Command(Action execute, Func<bool> canExecute = null, object tag = null)
            : base(_ => execute(), canExecute == null ? (Func<object, bool>)null : _ => canExecute(), tag)
        {
        }

        public bool CanExecute() => CanExecute(null);

        public void Execute() => Execute(null);
    }

    public class TaskCommand : Command
    {
        /// <summary>Execute starts the task and returns without waiting for it.</summary>
        public TaskCommand(Func<Task> execute, Func<bool> canExecute = null, object tag = null)
            : base(() => execute(), canExecute, tag)
        {
        }
    }
}
