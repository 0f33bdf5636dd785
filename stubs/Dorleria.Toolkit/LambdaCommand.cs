// Stand-in for the maker's Dorleria.Toolkit (not public): LambdaCommand.
using System;
using System.Windows.Input;

namespace Dorleria.Toolkit.WPF
{
    /// <summary>An ICommand that runs its action (if any) and then raises Execute, when CanExecute allows it.</summary>
    public class LambdaCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public LambdaCommand(Action execute = null, Func<bool> canExecute = null)
        {
            _execute = execute; _canExecute = canExecute;
        }

        public event EventHandler<ExecutedEventHandler> Execute;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;

        void ICommand.Execute(object parameter)
        {
            if (!CanExecute(parameter)) return;
            _execute?.Invoke();
            Execute?.Invoke(this, new ExecutedEventHandler(parameter));
        }

        public void InvalidateCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
