// Stand-in for Catel.Extensions.Prism 4 (not served): BootstrapperBase<TShell>.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Catel.IoC;
using Catel.MVVM;
using Catel.MVVM.Tasks;
using Catel.Services;
using Catel.Windows;
using Catel.Windows.Threading;

namespace Catel
{
    /// <summary>
    /// Hands the non-WPF view models the application's UI dispatcher and WPF's keyboard, runs the container set-up, then the
    /// boot tasks the application adds, then creates, initializes and keeps the shell.
    /// </summary>
    public abstract class BootstrapperBase<TShell> where TShell : DependencyObject
    {
        protected BootstrapperBase(IServiceLocator serviceLocator = null)
        {
            Container = serviceLocator ?? ServiceLocator.Default;
        }

        protected IServiceLocator Container { get; }

        public DependencyObject Shell { get; private set; }

        /// <summary>
        /// Unlike the Prism bootstrapper that Catel's builds on, this stub sets up no module
        /// catalog, region adapters or modules.
        /// </summary>
        public void Run()
        {
            UIHost.Context = new DispatcherSynchronizationContext(DispatcherHelper.CurrentDispatcher);
            UIHost.Modifiers = () => (int)Keyboard.Modifiers;

            var tasks = new List<ITask> { new ActionTask("Configuring container", _ => ConfigureContainer()) };
            InitializeBootTasks(tasks);
            foreach (var task in tasks)
                task.Execute(null);

            Shell = CreateShell();
            InitializeShell();
        }

        /// <summary>Registers Catel's WPF services, as Catel does before the application's own registrations.</summary>
        protected virtual void ConfigureContainer()
        {
            var viewLocator = new ViewLocator();
            Container.RegisterInstance(typeof(IViewLocator), viewLocator);
            Container.RegisterInstance(typeof(IViewModelLocator), new ViewModelLocator());
            Container.RegisterInstance(typeof(IUIVisualizerService), new UIVisualizerService(viewLocator));
            Container.RegisterType(typeof(ISaveFileService), typeof(SaveFileService), RegistrationType.Transient);
            Container.RegisterType(typeof(IOpenFileService), typeof(OpenFileService), RegistrationType.Transient);
        }

        protected virtual void InitializeBootTasks(IList<ITask> bootTasks)
        {
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }
    }
}
