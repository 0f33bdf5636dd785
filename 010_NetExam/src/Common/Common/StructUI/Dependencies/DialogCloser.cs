/*
 * Lets a window be closed from a binding or code by setting an attached bool? value. Each change
 * runs DialogResultChanged, which copies the new value into Window.DialogResult.
 */
using System.Windows;

namespace Dorleria.NetExam {
    public static class DialogCloser {
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached(
                                                "DialogResult",
                                                typeof(bool?),
                                                typeof(DialogCloser),
                                                new PropertyMetadata(null, DialogResultChanged));

        private static void DialogResultChanged(DependencyObject  d,
                                                DependencyPropertyChangedEventArgs e) {
            // Changes on non-Window objects or hidden windows are ignored.
            if (d is Window window && window.IsVisible) {
                // A null new value becomes a null DialogResult.
                window.DialogResult = e.NewValue as bool?;
            }
        }

        public static void SetDialogResult(Window target,
                                           bool?  value) {
            target.SetValue(DialogResultProperty, value);
        }
    }
}
