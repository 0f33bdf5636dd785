// Stand-in for Catel.MVVM 4 (not served): UIVisualizerService on WPF.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Catel.IoC;
using Catel.MVVM;
using Dorleria.Toolkit.WPF.MVVM;

namespace Catel.Services
{
    /// <summary>
    /// Creates the window registered for a view model (here or in the view locator), gives it the view model and shows it
    /// as a dialog; the window closes when the view model is closed.
    /// </summary>
    public class UIVisualizerService : IUIVisualizerService
    {
        private readonly IViewLocator _viewLocator;
        private readonly Dictionary<Type, Type> _windows = new Dictionary<Type, Type>();

        public UIVisualizerService(IViewLocator viewLocator)
        {
            _viewLocator = viewLocator;
        }

        public void Register(Type viewModelType, Type windowType, bool throwExceptionIfExists = true)
        {
            if (throwExceptionIfExists && _windows.ContainsKey(viewModelType))
                throw new InvalidOperationException($"A window is already registered for '{viewModelType.FullName}'");
            _windows[viewModelType] = windowType;
        }

        public bool? ShowDialog(IViewModel viewModel, EventHandler<UICompletedEventArgs> completedProc = null)
        {
            if (!_windows.TryGetValue(viewModel.GetType(), out var windowType))
                windowType = _viewLocator.ResolveView(viewModel.GetType())
                    ?? throw new InvalidOperationException($"No window is registered for '{viewModel.GetType().FullName}'");

            var window = (Window)TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion(windowType);
            var container = windowType.GetInterfaces().FirstOrDefault(i => i.IsGenericType
                && i.GetGenericTypeDefinition() == typeof(IViewModelContainer<>) && i.GetGenericArguments()[0].IsInstanceOfType(viewModel));
            if (container != null)
                container.GetProperty(nameof(IViewModelContainer<IViewModel>.ViewModel)).SetValue(window, viewModel);
            else
                window.DataContext = viewModel;

            var owner = Application.Current?.MainWindow;
            if (owner != null && owner != window && owner.IsVisible)
                window.Owner = owner;

            AsyncEventHandler<ViewModelClosedEventArgs> closed = (sender, e) =>
            {
                if (window.IsVisible) window.DialogResult = e.Result;
                return Task.FromResult(0);
            };
            var viewModelBase = viewModel as ViewModelBase;
            if (viewModelBase != null) viewModelBase.ClosedAsync += closed;
            try
            {
                var result = window.ShowDialog();
                completedProc?.Invoke(this, new UICompletedEventArgs(viewModel, result));
                return result;
            }
            finally
            {
                if (viewModelBase != null) viewModelBase.ClosedAsync -= closed;
            }
        }
    }
}
