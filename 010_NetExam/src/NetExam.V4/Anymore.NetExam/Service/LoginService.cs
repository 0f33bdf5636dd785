/*
 * Opens the login form as a modal dialog through the UI visualizer, returns its dialog result and
 * passes any completion callback on.
 */
using System;
using Catel.IoC;
using Catel.Services;
using Dorleria.NetExam.ViewModels;

namespace Dorleria.NetExam.Service
{
    public class LoginService : ILoginService
    {
        private readonly IUIVisualizerService _visualizerService;

        public LoginService(IUIVisualizerService visualizerService)
        {
            _visualizerService = visualizerService;
        }

        public bool? ShowDialog(EventHandler<UICompletedEventArgs> completedProc = null)
        {
            // The view model is resolved from the global service locator on each call instead of
            // being injected.
            var model = ServiceLocator.Default.ResolveType<LoginFormViewModel>();
            return _visualizerService.ShowDialog(model, completedProc);
        }
    }
}
