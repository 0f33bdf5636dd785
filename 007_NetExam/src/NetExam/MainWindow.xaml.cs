/*
 * Provides the main window, which stays out of the taskbar until a user logs in. On
 * UserLoggedInEvent it opens the page for the user's type, fills in the user details, destroys the
 * splash and may run an automatic backup. A failed login or logout hides it again. Changing user
 * publishes a logout, marks a restart and closes the window. Closing is blocked while a crane
 * lesson is running; otherwise the service host is closed behind a progress window. After the
 * close, a restart starts a new process of the executable.
 */
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Shared;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Localization;
using Dorleria.Toolkit.Patterns.EventAggregator;
using NetExam.Controls;
using NetExam.Controls.Admin;
using NetExam.DB;
using NetExam.Events;
using NetExam.Forms;
using NetExam.Forms.ViewModels;
using NetExam.Settings;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Common.NetExam;
using Path = System.IO.Path;
using System.ServiceModel;
using NetExam.Service;

namespace NetExam
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// The edition title plus ".". With no edition it is just ".". App.OnStartup checks for an
        /// open window with this title.
        /// </summary>
        public static string MainWindowTitle
        {
            get { return App.Current.Edition.Return(x => x.Title, null) + "."; }
        }

        /// <summary>
        /// Read during field initialization, so App must have created its aggregator before
        /// constructing this window.
        /// </summary>
        private readonly IEventAggregator _eventAggregator = App.Current.EventAggregator;

        public MainWindow()
        {
            _eventAggregator.GetEvent<UserLoggedInEvent>().Subscribe(OnLoggedIn);
            _eventAggregator.GetEvent<UserLoginFailedEvent>().Subscribe(OnLoginFailed);
            _eventAggregator.GetEvent<UserLoggedOutEvent>().Subscribe(OnLoggedOut);

            InitializeComponent();
            Title = MainWindowTitle;
            ShowInTaskbar = false;
        }

        private void OnLoggedIn(Instructor currentUser)
        {
            BtnRestart.Content = LocalizationService.Instance.GetValueOrDefault("MainWindow.Restart", "Сменить пользователя");
            CreateFrame(currentUser);

            // user info
            tbUserInfo.Text = $"{(currentUser.UserType == -1 ? LocalizationService.Instance.GetValueOrDefault("UserType.Administrator", "Администратор") : Database.UserTypes[currentUser.UserType].ToString())}:";
            // UserType -1 is shown as the administrator label with no space before the last name.
            // Other values index Database.UserTypes.
            tbUserF.Text = $"{currentUser.LastName}";
            tbUserSpace.Text = $"{(currentUser.UserType == -1 ? "" : " ")}";
            tbUserI.Text = $"{currentUser.FirstName} ";
            tbUserO.Text = $"{currentUser.MidName} ";
            tbUserNick.Text = $"({currentUser.Nick})";

            Visibility = Visibility.Visible;
            ShowInTaskbar = true;
            // The splash is replaced only once the main window is visible.
            App.Current.DestroySplash();

            // A backup runs when enough whole days have passed. Example: BackupDays 7 and
            // LastBackup 8 days ago gives 8 >= 7, so it writes "dd_MM_yyyy_auto_backup.backup"
            // into BackupPath. LastBackup is saved only if Backup does not throw.
            if (ServiceSettings.Current.BackupActive)
            {
                if (Directory.Exists(ServiceSettings.Current.BackupPath))
                {
                    if ((DateTime.Now - ServiceSettings.Current.LastBackup).TotalDays >= ServiceSettings.Current.BackupDays)
                    {
                        try
                        {
                            Database.Backup(ServiceSettings.Current.BackupPath + "\\" + DateTime.Now.ToString("dd_MM_yyyy_") + "auto_backup.backup");
                            ServiceSettings.Current.LastBackup = DateTime.Now;
                            ServiceSettings.Current.SaveSettings();
                        }
                        catch (Exception)
                        {
                            // ignored: Database.Backup logs it
                        }
                    }
                }
                else
                {
                    // Auto backup is enabled but the folder does not exist, so the user is told
                    // instead.
                    MsgWindow.Show(MessageText.DBAutoBackupNoPath);
                }
            }
        }

        private void OnLoginFailed(string userName)
        {
            Visibility = Visibility.Hidden;
        }

        private void OnLoggedOut()
        {
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Casts UserType to UserTypesEnum to pick the page. Any value outside the four cases
        /// leaves page null, and that null is passed to Navigate.
        /// </summary>
        private void CreateFrame(Instructor currentUser)
        {
            Page page = null;
            switch ((UserTypesEnum)currentUser.UserType)
            {
                case UserTypesEnum.Administrator:
                    page = new AdminPage();
                    break;
                case UserTypesEnum.Instructor:
                    page = new InstructorPage();
                    break;
                case UserTypesEnum.Observer:
                    page = new InspectorPage();
                    break;
                case UserTypesEnum.CraneInstructor:
                    page = new Controls.Crane.InstructorPage();
                    break;
            }

            MainFrame.Navigate(page);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var host = NetExamServiceHost.SrvHost;
            // Announces that the main window has finished loading.
            _eventAggregator.GetEvent<MainWindowShownEvent>().Publish();
        }

        /// <summary>
        /// Set only by BtnRestart_Click. Window_Closing uses it to choose the progress text, and
        /// Window_Closed uses it to relaunch.
        /// </summary>
        private bool _isRestarting;

        private void Window_Closed(object sender, EventArgs e)
        {
            // The user database is disconnected before the new process is started.
            if (_isRestarting)
            {
                //перезапуск, если нужно
                ObjectFactory.Resolve<IUnitOfWork>().UserDatabase.Disconnect();
                Process.Start(Assembly.GetExecutingAssembly().Location);
            }
        }

        /// <summary>
        /// While a crane lesson runs, the user is sent back to a tab instead: tab 0 on
        /// InspectorPage, tab 1 on InstructorPage. Otherwise the user must confirm the reconnect.
        /// </summary>
        private void BtnRestart_Click(object sender, RoutedEventArgs e)
        {
            //проверка, если запушен урок - нельзя выполнить перезагрузку
            if (Controls.Crane.LessonControl.Current != null && Controls.Crane.LessonControl.Current.IsStart)
            {
                MsgWindow.Show(MessageText.MainWindowNoCloseLessonIsStart);
                if (MainFrame.Content is InspectorPage)
                {
                    (MainFrame.Content as InspectorPage).tcMain.SelectedIndex = 0;
                    return;
                }
                //переход на главную страницу
                if (MainFrame.Content is InstructorPage)
                {
                    (MainFrame.Content as InstructorPage).tcMain.SelectedIndex = 1;
                }
                return;
            }
            if (MsgWindow.Show(MessageText.DBReconnect, type: MsgWindowType.YesNo) == true)
            {
                // Logout clears App.CurrentUser and hides this window. Clearing Title means the
                // closing window no longer has MainWindowTitle, which the relaunched process
                // checks.
                _eventAggregator.GetEvent<UserLoggedOutEvent>().Publish();
                Title = string.Empty;
                _isRestarting = true;
                this.Close();
            }
        }

        /// <summary>
        /// Uses the same running-lesson guard as BtnRestart_Click, but cancels the close. If the
        /// close goes ahead, the service host is shut down behind an indeterminate progress window.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Controls.Crane.LessonControl.Current != null && Controls.Crane.LessonControl.Current.IsStart)
            {
                MsgWindow.Show(MessageText.MainWindowNoCloseLessonIsStart);
                if (MainFrame.Content is InspectorPage)
                {
                    (MainFrame.Content as InspectorPage).tcMain.SelectedIndex = 0;
                }
                //переход на главную страницу
                else if (MainFrame.Content is InstructorPage)
                {
                    (MainFrame.Content as InstructorPage).tcMain.SelectedIndex = 1;
                }
                e.Cancel = true;
            }

            if (!e.Cancel)
            {
                LongOperationViewModel model = LongOperationStatusWindow.ShowLongOperationWindow();
                model.IsIndeterminate = true;
                model.Text = _isRestarting ? LocalizableString.Create("MainWindow.ChangingUser", "Подготовка к смене пользователя...") :
                    LocalizableString.Create("MainWindow.Closing", "Завершение работы программы...");
                try
                {
                    var srv = NetExamServiceHost.SrvHost;
                    if (srv != null)
                    {
                        using (srv)
                        {
                            try
                            {
                                // The host gets three seconds to close gracefully. Any failure
                                // aborts it, and the using block disposes it either way.
                                srv.Close(TimeSpan.FromSeconds(3));
                            }
                            catch
                            {
                                srv.Abort();
                            }
                        }
                    }

                }
                catch
                {
                }
                finally
                {
                    model.Close();
                    // Closes the progress model and joins its thread before the window finishes
                    // closing.
                    model.Thread.Do(x => x.Join());
                }
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn_min_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void BtnMaxNormal_Click(object sender, RoutedEventArgs e)
        {
            // A checked toggle means restore to normal; an unchecked one means maximize.
            if ((sender as ToggleButton).IsChecked.GetValueOrDefault())
                WindowState = WindowState.Normal;
            else
                WindowState = WindowState.Maximized;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the toggle in sync when the window state changes in other ways: it is checked
            // exactly when the state is Normal.
            BtnMaxNormal.IsChecked = (WindowState == WindowState.Normal);
        }

        /// <summary>
        /// Opens help.pdf from the current directory through the shell. Any failure to start it
        /// shows the help-file-not-found message.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Process proc = new Process();
            try
            {
                proc.StartInfo.UseShellExecute = true;
                proc.StartInfo.FileName = Environment.CurrentDirectory + "\\help.pdf";
                proc.StartInfo.CreateNoWindow = true;
                proc.Start();
            }
            catch
            {
                MsgWindow.Show(LocalizationService.Instance.GetValueOrDefault("MainWindow.HelpFileNotFound", "Файл справки не найден"));
            }
        }
    }
}
