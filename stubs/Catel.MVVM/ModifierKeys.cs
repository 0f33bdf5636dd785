// Stand-in for WPF's ModifierKeys as the non-WPF view models see it (internal, so that the WPF programs keep WPF's).
namespace System.Windows.Input
{
    [Flags]
    internal enum ModifierKeys { None = 0, Alt = 1, Control = 2, Shift = 4, Windows = 8 }
}
