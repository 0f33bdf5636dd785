/*
 * Admin page of the exam server. It shows the school's details, the program settings, the
 * instructors and one tile per candidate workstation. The constructor fills in translated labels
 * and builds the workstation list. It then subscribes to the client manager's connect and
 * disconnect events, which flip a tile's connection flag on the UI thread. LostFocus and Click
 * handlers write edits back through Database.Save and ServiceSettings.SaveSettings. UpdateData
 * reloads every bound view after a restore.
 */
using Dorleria.Utilities.Data;
using NetExam.Common;
using NetExam.DB;
using NetExam.Forms;
using NetExam.Report;
using NetExam.Service;
using NetExam.Settings;
using NetExamService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace NetExam.Controls.Admin
{
    /// <summary>
    /// Логика взаимодействия для AdminPage.xaml
    /// </summary>
    public partial class AdminPage : Page
    {
        /// <summary>
        /// One entry per workstation slot, named "1" up to MaxConnections. It is matched to clients
        /// by comparing Name with the client ID.
        /// </summary>
        public List<Comp> Comps = new List<Comp>();


        public AdminPage()
        {
            // These strings are added before InitializeComponent so that markup loaded there can
            // resolve them by key.
            this.Resources.Add("AdminPage.NoConnection", Common.Language.Instance.Get("AdminPage.NoConnection", "Нет соединения"));
            this.Resources.Add("AdminPage.ConnectionEstablished", Common.Language.Instance.Get("AdminPage.ConnectionEstablished", "Cоединение установлено"));
            InitializeComponent();

            // заполним поля перевода
            txUsers.Text = Common.Language.Instance.Get("AdminPage.Users", "Пользователи");
            txWorkPlacement.Text = Common.Language.Instance.Get("AdminPage.WorkPlacement", "Рабочий места кандидатов");
            gSchoolData.Header = Common.Language.Instance.Get("AdminPage.SchoolData", "Сведения об автошколе");
            txName.Text = Common.Language.Instance.Get("AdminPage.Name", "Название:");
            txInn.Text = Common.Language.Instance.Get("AdminPage.Inn", "ИНН:");
            txLincence.Text = Common.Language.Instance.Get("AdminPage.Licence", "Лицензия:");
            txSeria.Text = Common.Language.Instance.Get("AdminPage.Seria", "Серия");
            txNumber.Text = Common.Language.Instance.Get("AdminPage.Number", "Номер");
            txDataStartLicence.Text = Common.Language.Instance.Get("AdminPage.DataStartLicence", "Дата начала лицензии:");
            txDataEndLicence.Text = Common.Language.Instance.Get("AdminPage.DataEndLicence", "Дата окончания лицензии:");
            txSetupProgramm.Text = Common.Language.Instance.Get("AdminPage.SetupProgramm", "Настройки программы");
            txPortServer.Text = Common.Language.Instance.Get("AdminPage.PortServer", "Порт сервера:");
            txChangeAdminPassword.Text = Common.Language.Instance.Get("AdminPage.ChangeAdminPassword", "Сменить пароль Администратора");
            txMakeReserveCopyDB.Text = Common.Language.Instance.Get("AdminPage.MakeReserveCopyDB", "Делать резервную копию базы каждый");
            txDay.Text = Common.Language.Instance.Get("AdminPage.Day", "день");
            BtnSelectDir.Content = Common.Language.Instance.Get("AdminPage.SelectDir", "Обзор");
            txMakeBackupDB.Text = Common.Language.Instance.Get("AdminPage.MakeBackupDB", "Сделать резервную копию базы");
            txRestoreCopyDB.Text = Common.Language.Instance.Get("AdminPage.RestoreCopyDB", "Восстановить базу из резервной копии");


            // The handlers subscribed here look up a tile by client ID, so Comps must be filled
            // before any event matters.
            NetExamClientManager.OnClientConnnect += NetExamClientManager_OnClientConnnect;
            NetExamClientManager.OnClinetDisconnect += NetExamClientManager_OnClinetDisconnect;
            // The subscriptions are made before the list is built, so a client that connects in
            // between is also caught by the Clients check below.
            UpdateConnectState();

            // заполним ресты
            while (Comps.Count < Common.Common.MaxConnections)
              Comps.Add(new Comp() { Name = (Comps.Count + 1).ToString(), IsConnected = NetExamClientManager.Clients.Any(c => c.ID == (Comps.Count + 1).ToString()) });


            // Comps is a plain List and Comp raises no change notification, so later flag changes
            // do not reach the list on their own.
            lbClients.ItemsSource = Comps;
            UpdateData();
        }

        private void NetExamClientManager_OnClinetDisconnect(NetExamClient client)
        {
            // The client manager can raise this event off the UI thread. Invoke marshals the
            // change onto the thread that owns lbClients.
            this.Dispatcher.Invoke(() =>
            {
                lbClients.BeginInit();
                Comps.FirstOrDefault(c => c.Name == client.ID).IsConnected = false;
                lbClients.EndInit();
            });
        }

        private void NetExamClientManager_OnClientConnnect(NetExamClient client)
        {
            // Same as the disconnect handler: it finds the tile whose Name equals the client ID
            // and sets the flag on the UI thread.
            this.Dispatcher.Invoke(() =>
            {
                lbClients.BeginInit();
                Comps.FirstOrDefault(c => c.Name == client.ID).IsConnected = true;
                lbClients.EndInit();
            });
        }

        public void UpdateData()
        {
            lbInstructors.ItemsSource = Database.Instructors;
            // Clearing first forces the bindings to re-evaluate even when SchoolInfo is the same
            // object as before.
            gSchoolData.DataContext = null;
            gSchoolData.DataContext = Database.SchoolInfo;

            tbDirBackup.Text = ServiceSettings.Current.BackupPath;
            tbBackupDays.Text = ServiceSettings.Current.BackupDays.ToString();
            chbBackupActive.IsChecked = ServiceSettings.Current.BackupActive;
       

            // lic is written by Control_LostFocus as series, a semicolon, then number. Elements 0
            // and 1 of LisenceToArray fill those two boxes in that order.
            var lic = Database.SchoolInfo.lic;
            if (!string.IsNullOrEmpty(lic) && lic.Length > 0)
            {
                string[] sum = Database.LisenceToArray();
                tbLibSimbol.Text = sum[0];
                tbLicNum.Text = sum[1];
            }
        }

        /// <summary>
        /// Пользователь удалён, необходимо обновить список
        /// </summary>
        private void UserContainer_UserDeleted(object sender, EventArgs e)
        {
            // Reassigning the source reloads the instructor list from the database after a delete.
            lbInstructors.ItemsSource = Database.Instructors;
        }

        private void UpdateConnectState()
        {
            tbConnetcState.Text = NetExamServiceHost.IsOpen ?
                Common.Language.Instance.Get("AdminPage.ServiceRun", "Служба запущена") :
                Common.Language.Instance.Get("AdminPage.ServiceStop", "Служба остановлена");
        }


        private void BtnChangeAdminPassword_Click(object sender, RoutedEventArgs e)
        {
            UserNewPassword.ChangePassword(App.Current.MainWindow, Database.CurrentUser, true);
        }

        /// <summary>
        /// Запись данных о персоне
        /// </summary>
        private void GroupBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Saves the whole database whenever focus leaves the school-details group.
            Database.Save();
        }

        private void BtnBackup_Click(object sender, RoutedEventArgs e)
        {
            // The backup runs synchronously between showing and closing the progress window. The
            // success message appears after Backup returns.
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = Common.Language.Instance.Get("AdminPage.ArchiveBackup", "Архивы данных (*.backup)|*.backup"); ;
            if (saveFileDialog.ShowDialog() == true)
            {
                MsgWindow msgWindow = MsgWindow.ShowProgress(Common.Language.Instance.Get("AdminPage.BackupBegin", "Сохранение копии."));
                msgWindow.Show();

                Database.Backup(saveFileDialog.FileName);
                msgWindow.Close();

                MsgWindow.Show(Common.Language.Instance.Get("AdminPage.BackupSuccess", "Копия успешно сохранена."),
                    "",
                    MsgWindowType.Informaton);

            }
        }

        /// <summary>
        /// Восстановление данных
        /// </summary>
        private void BtnRestore_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is opened or changed unless the user first confirms the restore question.
            if (MsgWindow.Show(Common.NetExam.MessageText.DBRestoreQuestion,
                                  "",
                                  MsgWindowType.Question) == true)
            {

                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Filter = Common.Language.Instance.Get("AdminPage.ArchiveBackup", "Архивы данных (*.backup)|*.backup");
                openFileDialog.Multiselect = false;

                if (openFileDialog.ShowDialog() == true)
                {
                    MsgWindow msgWindow = MsgWindow.ShowProgress(Common.Language.Instance.Get("AdminPage.RestoreGoint", "Восстановление данных..."));
                    msgWindow.Show();
                    // A result of -1 is treated as failure. Any other value counts as success.
                    int restore = Database.Restore(openFileDialog.FileName);
                    msgWindow.Close();

                    if (restore == -1)
                    {
                        MsgWindow.Show(Common.NetExam.MessageText.DBRestoreError,
                                        "",
                                        MsgWindowType.Informaton);
                    }
                    else
                    {
                        MsgWindow.Show(Common.Language.Instance.Get("AdminPage.RestoreSuccess", "Данные восттановлены"),
                                   "",
                                   MsgWindowType.Informaton);
                    }
                    // The page reloads in both branches so its fields show whatever the database
                    // now holds.
                    UpdateData();
                }
            }

        }

        /// <summary>
        /// Every tile is marked disconnected before the host reconnects. Clients must connect again
        /// to set their flag through the connect event.
        /// </summary>
        private void tbServerPort_LostFocus(object sender, RoutedEventArgs e)
        {
            (lbClients.ItemsSource as List<Comp>).ForEach(c => c.IsConnected = false);
            ServiceSettings.Current.SaveSettings();
            NetExamServiceHost.Connect();
            UpdateConnectState();

        }

        /// <summary>
        /// Shared digit filter for numeric boxes. It strips every non-numeric character, so "12a3"
        /// becomes "123". Assigning Text raises this handler again, and that pass finds only
        /// digits.
        /// </summary>
        private void tbINN_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = (sender as TextBox);
            var i = tb.CaretIndex;

            if (tb.Text.Any(s => !Char.IsNumber(s)))
            {
                tb.Text = String.Join(String.Empty,
                    tb.Text.ToArray().Where(s => Char.IsNumber(s)).Select(s => s));
            }

            // The backup-days box gets an extra rule. Empty text, zero, or a value too large for
            // int (e.g. "99999999999") is replaced with "1".
            if ((sender as TextBox).Name == "tbBackupDays")
            {
                int days;
                if (String.IsNullOrEmpty(tbBackupDays.Text) || !int.TryParse(tbBackupDays.Text, out days) || days == 0)
                {
                    tbBackupDays.Text = "1";
                }
            }

            // The caret index is restored, because reassigning Text would otherwise move the
            // caret.
            tb.CaretIndex = i;

        }

        private void BtnSelectDir_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Focusing the box before filling it means its LostFocus fires once the user moves
                // on.
                tbDirBackup.Focus();
                tbDirBackup.Text = fbd.SelectedPath;

            }
        }
        private void Control_LostFocus(object sender, RoutedEventArgs e)
        {
            // The series and number are joined with ";", the format UpdateData splits back apart.
            Database.SchoolInfo.lic = tbLibSimbol.Text + ";" + tbLicNum.Text;
            Database.Save();

            // This is false only when the checkbox is indeterminate (null). In that case the
            // backup path and flag are left unchanged.
            if (chbBackupActive.IsChecked == true ||
                chbBackupActive.IsChecked == false)
            {
                // If the folder cannot be created, a message is shown, but the typed path is still
                // stored below.
                if (!System.IO.Directory.Exists(tbDirBackup.Text))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(tbDirBackup.Text);
                    }
                    catch
                    {
                        MsgWindow.Show(Common.NetExam.MessageText.DBAutoBackupNoPath,
                                       "",
                                       MsgWindowType.Informaton);
                    }

                }

                ServiceSettings.Current.BackupPath = tbDirBackup.Text;
                ServiceSettings.Current.BackupActive = chbBackupActive.IsChecked == true;
            }
            int backupDays;
            // If the days text does not parse, BackupDays falls back to 1.
            ServiceSettings.Current.BackupDays = int.TryParse(tbBackupDays.Text, out backupDays) ? backupDays : 1;
            ServiceSettings.Current.SaveSettings();
        }

        /// <summary>
        /// The start date must be strictly earlier than the end date. Equal dates are rejected too,
        /// and the date just edited is cleared.
        /// </summary>
        private void dtpLicBegin_LostFocus(object sender, RoutedEventArgs e)
        {
            if (dtpLicBegin.SelectedDate.HasValue && dtpLicEnd.SelectedDate.HasValue)
            {
                if (dtpLicBegin.SelectedDate.Value >= dtpLicEnd.SelectedDate.Value)
                {
                    MsgWindow.Show(Common.NetExam.MessageText.SchoolLicenseBeginIsNotCorrect,
                                    "",
                                    MsgWindowType.Informaton);
                    dtpLicBegin.SelectedDate = null;
                }
            }
        }

        /// <summary>
        /// Mirrors the start-date check, but clears the end date instead.
        /// </summary>
        private void dtpLicEnd_LostFocus(object sender, RoutedEventArgs e)
        {
            if (dtpLicBegin.SelectedDate.HasValue && dtpLicEnd.SelectedDate.HasValue)
            {
                if (dtpLicBegin.SelectedDate.Value >= dtpLicEnd.SelectedDate.Value)
                {
                    MsgWindow.Show(Common.NetExam.MessageText.SchoolLicenseEndIsNotCorrect,
                                     "",
                                    MsgWindowType.Informaton);
                    dtpLicEnd.SelectedDate = null;
                }
            }
        }
    }

    /// <summary>
    /// Row model for one workstation tile. Name holds the slot number as text and IsConnected its
    /// current state.
    /// </summary>
    public class Comp
    {
        public string Name { get; set; }
        public bool IsConnected { get; set; }
    }
}
