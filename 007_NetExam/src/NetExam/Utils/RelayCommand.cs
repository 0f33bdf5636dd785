using System;
using System.Windows.Input;

namespace NetExam.Utils
{
    /// <summary>Реализация интерфейса ICommand  </summary>
    public class RelayCommand : ICommand
    {
        private Predicate<object> _canExecute;
        readonly Action<object> _execute;

        /// <summary> Конструктор </summary>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _canExecute = canExecute;
            _execute = execute ?? throw new ArgumentNullException("execute");
        }

        /// <summary> событие готовности команды к выполнению </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary> проверка готовности к выполнению ICommand</summary>
        /// <param name="parameter">параметр события готовности к выполнению</param>
        /// <returns>результат проверки готовности команды к выполнению</returns>
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary> реализация метода Execute ICommand </summary>
        /// <param name="parameter">переменная с сообщением</param>
        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
