// Stand-in for Catel.MVVM 4 (not served), without WPF: IUIVisualizerService.
using System;
using Catel.MVVM;

namespace Catel.Services
{
    public interface IUIVisualizerService
    {
        /// <summary>Registers the window that shows the view model type.</summary>
        void Register(Type viewModelType, Type windowType, bool throwExceptionIfExists = true);

        /// <summary>Shows the view registered for the view model as a modal dialog; returns its dialog result.</summary>
        bool? ShowDialog(IViewModel viewModel, EventHandler<UICompletedEventArgs> completedProc = null);
    }
}
