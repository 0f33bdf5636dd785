// Stand-in for WPF's keyboard as the non-WPF view models see it (internal, so that the WPF programs keep WPF's): WPF's
// modifiers as the WPF program hands them in (UIHost); without a window no key is held.
using Catel.Windows;

namespace System.Windows.Input
{
    internal static class Keyboard
    {
        public static ModifierKeys Modifiers => (ModifierKeys)(UIHost.Modifiers?.Invoke() ?? 0);
    }
}
