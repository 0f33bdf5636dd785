using System;
using Catel.Services;

namespace Dorleria.NetExam.Service
{
    /// <summary>
    /// Login window service; completedProc, when given, receives the dialog's completion event.
    /// </summary>
    public interface ILoginService
    {
        /// <summary>Shows the login window; true when a user logged in.</summary>
        bool? ShowDialog(EventHandler<UICompletedEventArgs> completedProc = null);
    }
}
