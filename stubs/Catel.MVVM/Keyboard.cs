// Stand-in for WPF's keyboard as the non-WPF view models see it (internal, so that the WPF programs keep WPF's): without a window no key is held.
namespace System.Windows.Input
{
    internal static class Keyboard
    {
        public static ModifierKeys Modifiers => ModifierKeys.None;
    }
}
