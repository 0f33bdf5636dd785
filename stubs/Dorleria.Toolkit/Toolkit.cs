// Stand-in for Dorleria.Toolkit (root namespace) PerformanceCheck, Dorleria.Toolkit.Patterns.EventAggregator
// DataEventArgs<T>, and the non-WPF command of Dorleria.Toolkit.MVVM (LambdaCommand with its Execute event).
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace Dorleria.Toolkit
{
    /// <summary>Measures the time until Dispose and hands it to the callback (or traces the text it builds).</summary>
    public sealed class PerformanceCheck : IDisposable
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private readonly Action<TimeSpan> _report;

        public PerformanceCheck(Action<TimeSpan> report) => _report = report;

        public PerformanceCheck(Func<TimeSpan, string> message) => _report = elapsed => Trace.WriteLine(message(elapsed));

        public void Dispose()
        {
            if (!_stopwatch.IsRunning) return;
            _stopwatch.Stop();
            _report(_stopwatch.Elapsed);
        }
    }
}

namespace Dorleria.Toolkit.Patterns.EventAggregator
{
    public class DataEventArgs<T> : EventArgs
    {
        public DataEventArgs(T value) => Value = value;

        public T Value { get; }
    }
}

namespace Dorleria.Toolkit.MVVM
{
    public class ExecutedEventHandler : EventArgs
    {
        public ExecutedEventHandler(object parameter) => Parameter = parameter;

        public object Parameter { get; }
    }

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
