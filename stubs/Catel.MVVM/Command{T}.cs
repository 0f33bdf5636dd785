// Stand-in for Catel.MVVM 4 (not served), without WPF: Command<T>.
using System;
using System.Windows.Input;

namespace Catel.MVVM
{
    /// <summary>
    /// Unlike Catel's Command, raises no Executed event and fires CanExecuteChanged only from
    /// RaiseCanExecuteChanged, not on WPF requery.
    /// </summary>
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
}
