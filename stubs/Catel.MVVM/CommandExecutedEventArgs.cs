// Stand-in for Catel.MVVM 4 (not served), without WPF: CommandExecutedEventArgs.
using System;

namespace Catel.MVVM
{
    public class CommandExecutedEventArgs : EventArgs
    {
        public CommandExecutedEventArgs(ICatelCommand command, object commandParameter = null, string commandPropertyName = null)
        {
            Command = command; CommandParameter = commandParameter; CommandPropertyName = commandPropertyName;
        }

        public ICatelCommand Command { get; }
        public object CommandParameter { get; }
        public string CommandPropertyName { get; }
    }
}
