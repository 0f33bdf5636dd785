/*
 * Edits the central server's host and port, tests them through the injected check service and, on
 * save, writes them back to the shared settings as one http address. The constructor seeds both
 * fields from the saved address. The check command only stores the service's result for the view.
 * Save and cancel go through Catel's view model lifecycle, where saving calls SaveAsync before the
 * model closes.
 */
namespace Dorleria.NetExam.ViewModels
{
    using System;
    using System.Threading.Tasks;

    using Catel.Data;
    using Catel.MVVM;

    using Dorleria.NetExam.Settings;
    using Dorleria.Toolkit.Localization;

    using NetExamCommonUI;
    using NetExamCommonUI.Services;

    /// <summary>The central server's name and port (ServiceSettings.NetServerAddress): checked, then saved.</summary>
    public class ServerConnectionViewModel : ViewModelBase
    {
        private readonly IConnectionCheckService _connectionCheckService;

        public ServerConnectionViewModel(IConnectionCheckService connectionCheckService)
        {
            _connectionCheckService = connectionCheckService;
            Port = 80;
            var address = ServiceSettings.Current.NetServerAddress;
            if (!string.IsNullOrEmpty(address) && Uri.TryCreate(address, UriKind.Absolute, out var uri))
            {
                ServerName = uri.Host;
                Port = uri.Port;
            }

            CheckConnectionCommand = new Command(CheckConnection);
            SaveCommand = new TaskCommand(() => this.SaveAndCloseViewModelAsync());
            CancelCommand = new TaskCommand(async () =>
            {
                // Closes with result false, and only when Catel's cancel step reports success.
                if (await CancelViewModelAsync()) await CloseViewModelAsync(false);
            });
        }

        public override string Title => LocalizationService.Instance.GetValueOrDefault("SettingsWindow.Title", "Подключение к центральному серверу");

        public static readonly PropertyData ServerNameProperty = RegisterProperty(nameof(ServerName), typeof(string));

        public string ServerName
        {
            get { return GetValue<string>(ServerNameProperty); }
            set { SetValue(ServerNameProperty, value); }
        }

        public static readonly PropertyData PortProperty = RegisterProperty(nameof(Port), typeof(int));

        public int Port
        {
            get { return GetValue<int>(PortProperty); }
            set { SetValue(PortProperty, value); }
        }

        public static readonly PropertyData ConnectionResultProperty = RegisterProperty(nameof(ConnectionResult), typeof(ConnectionResult));

        /// <summary>The last check's status and message (null before the first check).</summary>
        public ConnectionResult ConnectionResult
        {
            get { return GetValue<ConnectionResult>(ConnectionResultProperty); }
            private set { SetValue(ConnectionResultProperty, value); }
        }

        public Command CheckConnectionCommand { get; }

        public TaskCommand SaveCommand { get; }

        public TaskCommand CancelCommand { get; }

        private void CheckConnection()
        {
            // Replaces the previous result and saves nothing, so an unchecked or failed address
            // can still be saved.
            ConnectionResult = _connectionCheckService.TryConnect(ServerName, Port);
        }

        protected override Task<bool> SaveAsync()
        {
            ServiceSettings.Current.NetServerAddress = $"http://{ServerName}:{Port}";
            ServiceSettings.Current.SaveSettings();
            // Returning true lets the close after saving go ahead.
            return Task.FromResult(true);
        }
    }
}
