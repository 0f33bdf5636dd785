using System;
using System.Windows;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Settings;

namespace Dorleria.NetExam
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Common.Application
    {
        public static new App Current => (App)System.Windows.Application.Current;

        /// <summary>
        /// Программа завершает работу
        /// </summary>
        public bool IsClosing { get; set; }

        /// <summary>
        /// Сетевой режим: сервер работает с центральным сервером, адрес которого задан в настройках
        /// </summary>
        public bool IsNetMode() => !string.IsNullOrEmpty(ServiceSettings.Current.NetServerAddress);

        /// <summary>
        /// Запрещает закрытие главного окна (на время долгой операции)
        /// </summary>
        public void PreventFromClosing() => SetCanClose(false);

        public void EnableClosing() => SetCanClose(true);

        protected override void OnStartup(StartupEventArgs e)
        {
            var bootstrapper = new ApplicationBootstrapper();
            bootstrapper.RegisterProductConfiguration();
            bootstrapper.InitAutoMapper();

            ChangeTheme();

            base.OnStartup(e);

            // Вход пользователя (окно входа) проходит до главного окна: программа закрывается с главным окном
            bootstrapper.Run();
            ShutdownMode = ShutdownMode.OnMainWindowClose;
        }

        private void ChangeTheme()
        {
            var uri = new Uri("/NetExam;component/Resources/" + CommonConfiguration.ThemeStyleName + "/Colours_Brushes.xaml",
                UriKind.RelativeOrAbsolute);
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = uri });
        }

        private void SetCanClose(bool canClose)
        {
            if (MainWindow is MainWindow mainWindow)
            {
                mainWindow.CanClose = canClose;
            }
        }
    }
}
