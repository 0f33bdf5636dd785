/*
 * Configures and launches a Catel application whose shell is a server connection form.
 * ConfigureContainer registers the REST and connection-check services and pairs the form with its
 * view model. InitializeShell builds that view model from the container, binds it to the form and
 * shows the form as the main window.
 */
using System.Collections.Generic;
using Catel;
using Catel.IoC;
using Catel.Logging;
using Catel.MVVM;
using Catel.MVVM.Tasks;
using Catel.Services;
using Dorleria.NetExam;
using Dorleria.NetExam.Forms;
using NetExamCommonUI.Services;

using System.Windows;

namespace NetExamServerSettings {
    using RestService = global::Dorleria.NetExam.Service.RestService;
    using ServerConnectionCheckService = global::Dorleria.NetExam.Service.ServerConnectionCheckService;
    using ServerConnectionViewModel = global::Dorleria.NetExam.ViewModels.ServerConnectionViewModel;

    public class ApplicationBootstrapper : Catel.BootstrapperBase<MainWindow>
	{
		#region Fields
		/// <summary>
		/// Always ServiceLocator.Default; the constructor argument is only handed to the base
		/// class.
		/// </summary>
		private readonly IServiceLocator m_serviceLocator = ServiceLocator.Default;
		#endregion

		public ApplicationBootstrapper(IServiceLocator serviceLocator = null)
			: base(serviceLocator)
		{
		}

		protected override void ConfigureContainer()
		{
			base.ConfigureContainer();

			m_serviceLocator.RegisterType<Dorleria.NetExam.Service.IRestService, RestService>();
			m_serviceLocator.RegisterType<IConnectionCheckService, ServerConnectionCheckService>();

			// The form is mapped to its view model here and the reverse below, so either can be
			// resolved from the other.
			var viewModelLocator = ServiceLocator.Default.ResolveType<IViewModelLocator>();
			viewModelLocator.Register(typeof(ServerConnectionForm), typeof(ServerConnectionViewModel));
            ServiceLocator.Default.ResolveType<IUIVisualizerService>().Register(typeof(ServerConnectionViewModel), typeof(ServerConnectionForm));
        }

		protected override DependencyObject CreateShell()
		{
            return new ServerConnectionForm();
        }

		protected override void InitializeShell()
		{
			var window = Shell as Window;
			if (window != null)
			{ 
				// Constructor parameters are filled from the container, which is why the services
				// registered in ConfigureContainer must exist before this runs.
				var serverConnectionViewModel = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<ServerConnectionViewModel>();
				Argument.IsNotNull("InitializeShell.ServerConnectionViewModel", serverConnectionViewModel);
				window.DataContext = serverConnectionViewModel;
				Application.Current.MainWindow = window;
				// With no owner the form is a top-level window.
				window.Owner = null;
				window.NoFlickeringShow();
            }
		}

		protected override void InitializeBootTasks(IList<ITask> bootTasks)
		{
			// Queued as a boot task named beforeShell that calls BeforeShell.
			bootTasks.Add(new ActionTask("beforeShell", delegate(ITaskProgressTracker tracker)
					{
				BeforeShell();
			}));
		}

        private void BeforeShell()
        {
        }
    }
}
