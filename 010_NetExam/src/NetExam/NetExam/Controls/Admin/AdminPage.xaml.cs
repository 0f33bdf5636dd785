/*
 * Runs the admin page, which shows instructors, school details, backup settings and one slot per
 * student workstation. Each slot's connected flag follows the client connect and disconnect events
 * of NetExamClientManager. The constructor sets the localized texts, subscribes to those static
 * events, builds the slots and loads data through UpdateDada. Edits are committed in LostFocus
 * handlers: school fields go through the school service and backup options through
 * ServiceSettings. Backup and restore run through the view model, which raises LongRunningOpEvent.
 * DoLongRunningOp then runs the work in the background and reloads the page on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Controls.Component;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Forms;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.Settings;
using Dorleria.NetExam.ViewModels;
using Dorleria.Toolkit;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Localization;
using Microsoft.Win32;
using NetExamService;
using Application = System.Windows.Application;
namespace Dorleria.NetExam.Controls.Admin
{
    public partial class AdminPage : Page
    {
        #region Private Fields

        private readonly IInstructorService _instructorService;
        private readonly ISchoolService _schoolService;

        /// <summary>
        /// One entry per workstation slot, bound to lbClients. A slot is matched to a client when
        /// the client's ID string equals the slot's Name. Later state changes reach the list
        /// through Comp's PropertyChanged, not by replacing the list.
        /// </summary>
        public List<Comp> Comps = new List<Comp>();

        #endregion Private Fields

        #region Public Constructors

        public AdminPage(IInstructorService instructorService, ISchoolService schoolService)
        {
            _instructorService = instructorService;
            _schoolService = schoolService;
            // These resources are added before InitializeComponent, so the keys already exist
            // while the page's markup is loaded.
            this.Resources.Add("AdminPage.NoConnection", Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.NoConnection","Нет соединения"));
            this.Resources.Add("AdminPage.ConnectionEstablished", Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.ConnectionEstablished","Cоединение установлено"));
            InitializeComponent();

            txUsers.Text = Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.Users","Пользователи");
            txWorkPlacement.Text = Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.WorkPlacement","Рабочий места курсантов");
            gSchoolData.Header = Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.SchoolData","Сведения об автошколе");
            txName.Text = Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.Name","Название:");
            txInn.Text = Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.Inn","ИНН:");
            txLincence.Text = Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.Licence","Лицензия:");
            txSeria.Text = Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.Seria","Серия");
            txNumber.Text = Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.Number","Номер");
            txDataStartLicence.Text = Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.DataStartLicence","Дата начала лицензии:");
            txDataEndLicence.Text = Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.DataEndLicence","Дата окончания лицензии:");
            txSetupProgramm.Text = Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.SetupProgramm","Настройки программы");
            txPortServer.Text =  Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.PortServer","Порт сервера:");
            txChangeAdminPassword.Text =  Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.ChangeAdminPassword","Сменить пароль Администратора");
            txMakeReserveCopyDB.Text =  Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.MakeReserveCopyDB","Делать резервную копию базы каждый");
            txDay.Text = Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.Day","день");
            BtnSelectDir.Content = Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.SelectDir","Обзор");
            txMakeBackupDB.Text = Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.MakeBackupDB","Сделать резервную копию базы");
            txRestoreCopyDB.Text = Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.RestoreCopyDB","Восстановить базу из резервной копии");

            // The handlers marshal to the Dispatcher, so these events may be raised off the UI
            // thread.
            NetExamClientManager.OnClientConnect += NetExamClientManagerOnClientConnect;
            NetExamClientManager.OnClientDisconnect += NetExamClientManagerOnClientDisconnect;
            UpdateConnectState();

            // Each pass names the new slot Count + 1 before it is added. With MaxConnections 3 the
            // names are "1", "2" and "3". Each slot starts connected if a client with that ID is
            // already present, so clients that connected before the page was built still show as
            // connected.
            while (Comps.Count < DefaultConfiguration.MaxConnections)
            {
                Comps.Add(new Comp() { Name = (Comps.Count + 1).ToString(CultureInfo.InvariantCulture), IsConnected = NetExamClientManager.Clients.Any(c => c.ID == (Comps.Count + 1).ToString()) });
            }

            lbClients.ItemsSource = Comps;

            UpdateDada();
            // Only a data context that is an AdminPageViewModel gets DoLongRunningOp subscribed to
            // its LongRunningOpEvent.
            DataContextChanged += (s, e) => (e.NewValue as AdminPageViewModel).Do(vm => vm.LongRunningOpEvent += DoLongRunningOp);
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Queries the instructor service again on every read.
        /// </summary>
        public IEnumerable<DB.Entities.Instructor> Instructors => _instructorService.GetInstructorsList();

        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// Does nothing once the app is closing. Otherwise it finds, on the UI thread, the slot
        /// whose Name equals the client ID and clears its flag. An ID with no matching slot makes
        /// FirstOrDefault return null.
        /// </summary>
        private void NetExamClientManagerOnClientDisconnect(NetExamClient client)
        {
            if (App.Current.IsClosing)
            {
                return;
            }

            Dispatcher.Invoke(() =>
            {
                lbClients.BeginInit();
                Comps.FirstOrDefault(c => c.Name == client.ID).Do(x =>
                {
                    x.IsConnected = false;
                });
                lbClients.EndInit();
            });
        }

        /// <summary>
        /// Mirror of the disconnect handler: it sets the matching slot's flag to true.
        /// </summary>
        private void NetExamClientManagerOnClientConnect(NetExamClient client)
        {
            if (App.Current.IsClosing)
            {
                return;
            }

            Dispatcher.Invoke(() =>
            {
                lbClients.BeginInit();
                Comps.FirstOrDefault(c => c.Name == client.ID).Do(x =>
                {
                    x.IsConnected = true;
                });
                lbClients.EndInit();
            });
        }

        /// <summary>
        /// Reloads every bound control from the services and settings. It runs at construction and
        /// after each long-running operation, so data changed by a restore shows up.
        /// </summary>
        public void UpdateDada()
        {
            lbInstructors.ItemsSource = _instructorService.GetInstructorsList();
            // The context is cleared first because setting a dependency property to the same
            // instance does not notify. This way the bindings refresh even when GetSchool returns
            // the same object.
            gSchoolData.DataContext = null;
            gSchoolData.DataContext = _schoolService.GetSchool();
            tbDirBackup.Text = ServiceSettings.Current.BackupPath;
            tbBackupDays.Text = ServiceSettings.Current.BackupDays.ToString(CultureInfo.InvariantCulture);
            chbBackupActive.IsChecked = ServiceSettings.Current.BackupActive;

            // Lic is stored as "series;number", the form written by Control_LostFocus. "AB;123"
            // fills both boxes. ";123" splits into one part because empty entries are dropped, so
            // neither box changes.
            if (!string.IsNullOrEmpty(_schoolService.GetSchool().Lic) && _schoolService.GetSchool().Lic.Length > 0)
            {
                string[] lic = _schoolService.GetSchool().Lic.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                if (lic.Length == 2)
                {
                    tbLibSimbol.Text = lic[0];
                    tbLicNum.Text = lic[1];
                }
            }
        }

        /// <summary>
        /// Shows the running or stopped text based on ServiceManager.IsOpen. It is called again
        /// after a port change restarts the services.
        /// </summary>
        private void UpdateConnectState()
        {
            tbConnetcState.Text = ServiceManager.IsOpen ? Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.ServiceRun","Служба запущена") : Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("AdminPage.ServiceStop","Служба остановлена");
        }

        #endregion Public Methods

        #region Private Methods

        private void BtnChangeAdminPassword_Click(object sender, RoutedEventArgs e)
        {
            UserNewPassword.ChangePassword(Application.Current.MainWindow, _instructorService.GetCurrentUser(), true, "");
        }

        /// <summary>
        /// Any focus loss inside the school group box commits pending school edits.
        /// </summary>
        private void GroupBox_LostFocus(object sender, RoutedEventArgs e)
        {
            _schoolService.SaveChanges();
        }

        private void BtnBackup_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as AdminPageViewModel)?.BackupCommand.Execute();
        }

        private void BtnRestore_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as AdminPageViewModel)?.RestoreCommand.Execute();
        }

        /// <summary>
        /// Runs action on a background task and reports the outcome. True shows finishText, false
        /// shows nothing, and an exception shows its message. The overlay and wait cursor appear
        /// only after the 1.5 s tick, so short operations finish without a flash. Closing the app
        /// is blocked from before the start until the UI-thread cleanup runs.
        /// </summary>
        private void DoLongRunningOp(Func<bool> action, LocalizableString finishText)
        {
            var timer = new System.Windows.Threading.DispatcherTimer()
            {
                Interval = TimeSpan.FromSeconds(1.5)
            };
            // The timer is created on the UI thread, so this handler runs there and may touch the
            // overlay.
            timer.Tick += (s, ee) =>
            {
                timer.Start();
                Overlay.Visibility = Visibility.Visible;
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            };
            App.Current.PreventFromClosing();
            timer.Start();
            // The action runs off the UI thread, so it must not touch controls directly.
            Task.Factory.StartNew(() =>
            {
                string message = null;
                try
                {
                    if (action())
                    {
                        message = (string)finishText;
                    }
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                }
                finally
                {
                    // The finally block queues cleanup on the UI thread whether the action
                    // succeeded, failed or threw. Stopping the timer there means no tick can show
                    // the overlay after the work has ended.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        App.Current.EnableClosing();
                        System.Windows.Input.Mouse.OverrideCursor = null;
                        timer.Stop();
                        UpdateDada();
                        Overlay.Visibility = Visibility.Hidden;
                        if (message != null)
                        {
                            MsgWindow.Show(message, "", MsgWindowType.OkOnly);
                        }
                    }));
                }
            });
        }

        /// <summary>
        /// Every slot is marked disconnected before the services restart with the saved port. The
        /// slots then turn connected only as clients raise OnClientConnect again.
        /// </summary>
        private void tbServerPort_LostFocus(object sender, RoutedEventArgs e)
        {
            ((List<Comp>)lbClients.ItemsSource).ForEach(c => c.IsConnected = false);
            ServiceSettings.Current.SaveSettings();
            ServiceManager.StartServices(ServiceSettings.Current.ServiceRootPath);

            UpdateConnectState();
        }

        #endregion Private Methods

        /// <summary>
        /// One handler serves several numeric boxes, as the Name check shows. Non-digits are
        /// stripped, so "12a3" becomes "123". Setting Text raises TextChanged again, but that
        /// second pass finds only digits and changes nothing.
        /// </summary>
        private void tbINN_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb == null) { return; }

            var index = tb.CaretIndex;
            if (tb.Text.Any(s => !Char.IsNumber(s)))
            {
                tb.Text = string.Join(string.Empty, tb.Text.ToArray().Where(char.IsNumber).Select(s => s).ToArray());
            }

            // The backup-days box never stays empty, zero or unparsable. For example "0", "" or a
            // value too large for int all become "1".
            if (tb.Name == "tbBackupDays")
            {
                int days;
                if (string.IsNullOrEmpty(tbBackupDays.Text) || !int.TryParse(tbBackupDays.Text, out days) || days == 0)
                {
                    tbBackupDays.Text = "1";
                }
            }

            // Puts the caret back at its saved index, so it does not jump to the start after Text
            // is rewritten.
            tb.CaretIndex = index;
        }

        private void BtnSelectDir_Click(object sender, RoutedEventArgs e)
        {
            // A Windows Forms dialog is used because WPF has no built-in folder picker.
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                tbDirBackup.Focus();
                tbDirBackup.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// Saves the licence as "series;number" so UpdateDada can split it back. The backup path
        /// and active flag change only when backup is off or the chosen folder exists. If backup is
        /// checked but the folder is missing, a warning is shown and the old values stay. The
        /// backup days and the settings save still happen in that case.
        /// </summary>
        private void Control_LostFocus(object sender, RoutedEventArgs e)
        {
            _schoolService.GetSchool().Lic = tbLibSimbol.Text + ";" + tbLicNum.Text;
            _schoolService.SaveChanges();

            if ((chbBackupActive.IsChecked == true && System.IO.Directory.Exists(tbDirBackup.Text)) || chbBackupActive.IsChecked == false)
            {
                ServiceSettings.Current.BackupPath = tbDirBackup.Text;
                ServiceSettings.Current.BackupActive = chbBackupActive.IsChecked == true ? true : false;
            }
            else
            {
                MsgWindow.Show(MessageText.DBAutoBackupNoPath);
            }
            // An empty box falls back to 1. Otherwise tbINN_TextChanged has already reduced the
            // text to digits.
            ServiceSettings.Current.BackupDays = string.IsNullOrEmpty(tbBackupDays.Text) ? 1 : int.Parse(tbBackupDays.Text);
            ServiceSettings.Current.SaveSettings();
        }

        private void dtpLicEnd_LostFocus(object sender, RoutedEventArgs e)
        {
            // The end date must be strictly after the start date. Equal dates, such as both on the
            // same day, are rejected and the end date is cleared.
            if (dtpLicBegin.SelectedDate != null && dtpLicEnd.SelectedDate != null && dtpLicBegin.SelectedDate >= dtpLicEnd.SelectedDate)
            {
                MsgWindow.Show(MessageText.SchoolLicenseEndIsNotCorrect);
                dtpLicEnd.SelectedDate = null;
            }
        }
    }

    /// <summary>
    /// One workstation slot in lbClients. IsConnected raises PropertyChanged only when the value
    /// actually changes, so repeated connect events for the same client cause no extra updates.
    /// </summary>
    public class Comp : INotifyPropertyChanged
    {
        private bool _isConnected;

        public string Name { get; set; }

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                if (_isConnected == value) { return; }
                _isConnected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsConnected)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
