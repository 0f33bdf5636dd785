// Stand-in for Catel.MVVM 4 (not served): Catel.Windows.ApplicationExtensions.
using System.Linq;
using System.Windows;

namespace Catel.Windows
{
    public static class ApplicationExtensions
    {
        /// <summary>The active window of the application, else its main window.</summary>
        public static Window GetActiveWindow(this Application application)
            => application?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? application?.MainWindow;
    }
}
