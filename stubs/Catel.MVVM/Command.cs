// Stand-in for Catel.MVVM 4 (not served), without WPF: Command.
using System;

namespace Catel.MVVM
{
    public class Command : Command<object>
    {
        public Command(Action execute, Func<bool> canExecute = null, object tag = null)
            : base(_ => execute(), canExecute == null ? (Func<object, bool>)null : _ => canExecute(), tag)
        {
        }

        public bool CanExecute() => CanExecute(null);

        public void Execute() => Execute(null);
    }
}
