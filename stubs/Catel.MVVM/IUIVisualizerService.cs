// Stand-in for Catel.MVVM 4 (not served), without WPF: IUIVisualizerService.
using System;
using Catel.MVVM;

namespace Catel.Services
{
    public interface IUIVisualizerService
    {
        /// <summary>Shows the view registered for the view model as a modal dialog; returns its dialog result.</summary>
        bool? ShowDialog(IViewModel viewModel, EventHandler<UICompletedEventArgs> completedProc = null);
    }
}
