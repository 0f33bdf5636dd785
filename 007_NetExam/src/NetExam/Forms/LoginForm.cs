/*
 * Authenticates a methodist in a modal window before the application continues. On load and on
 * each user-type change, it makes sure an administrator record exists and fills the login combo
 * with methodist accounts. Enter either forces a password change for an account whose stored
 * password is null or requires a typed password, then asks the instructor service to log in. A
 * non-null result is kept in _loggedInUser and closes the dialog. ExecuteAuthorize shows the
 * window and publishes a logged-in or a login-failed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Common;
using Common.NetExam;
using Dorleria.IA_Testing;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.NetExam.Shared;
using Microsoft.Practices.Unity;
using Dorleria.Toolkit.WPF.Localization;
using NetExam.Events;

namespace NetExam.Forms
{
    /// <summary>
    /// Логика взаимодействия для LoginForm.xaml
    /// </summary>
    public partial class LoginForm : Window
    {
        [Dependency]
        public IInstructorService InstructorService { get; set; }

        /// <summary>
        /// Set only by TryLogin in the Enter handler; ExecuteAuthorize reads it after the dialog
        /// has closed.
        /// </summary>
        private Instructor _loggedInUser;

        public LoginForm()
        {
            this.BuildUp();
            InitializeComponent();

            Btn_NewUser.Content = LocalizationService.Instance.GetValueOrDefault("LoginForm.NewUser", "Новый пользователь");
            txTypeUser.Text = LocalizationService.Instance.GetValueOrDefault("LoginForm.TypeUser", "Тип пользователя:");
            txLogin.Text = LocalizationService.Instance.GetValueOrDefault("LoginForm.Login", "Имя учетной записи:");
            txPassword.Text = LocalizationService.Instance.GetValueOrDefault("LoginForm.Password", "Пароль:");
            Btn_Enter.Content = LocalizationService.Instance.GetValueOrDefault("LoginForm.Enter", "Войти");
            txAuthUser.Text = LocalizationService.Instance.GetValueOrDefault("LoginForm.AuthUser", "Авторизация пользователя");
            btn_close.Content = LocalizationService.Instance.GetValueOrDefault("LoginForm.Close", "x");
            btn_min.Content = LocalizationService.Instance.GetValueOrDefault("LoginForm.Min", "_");
            Title = MainWindow.MainWindowTitle;
            cbUserType.SelectedIndex = 0;
            // The user list is loaded on Loaded, after the service has been injected and the
            // controls exist.
            Loaded += LoginForm_Loaded;
        }

        private void LoginForm_Loaded(Object sender, RoutedEventArgs e)
        {
            UpdateUsers();
        }

        /// <summary>
        /// After reloading, the typed login and password are cleared. Any exception is shown as
        /// full text instead of leaving the event handler.
        /// </summary>
        private void UserType_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            try
            {
                UpdateUsers();
                cbUsers.Text = string.Empty;
                tbPassw.Password = string.Empty;
            }
            catch (Exception ex)
            {
                MsgWindow.Show(ex.ToString());
            }
        }

        public void UpdateUsers()
        {
            // Creates the administrator, passing AdminLogin for both arguments, whenever the
            // service reports none, so each list refresh also seeds that record.
            if (!InstructorService.AdminExists())
            {
                InstructorService.AddAdmin(Common.Common.AdminLogin, Common.Common.AdminLogin);
            }
            cbUsers.ItemsSource = InstructorService.GetInstructorsList()
                .Where(i => i.UserType == (Int32) UserTypesEnum.Methodist)
                .ToList();
        }

        private void Btn_Enter_Click(Object sender, RoutedEventArgs e)
        {
            // cbUsers.Text holds whatever was typed or picked, so a login that is not in the list
            // can still be tried.
            if (string.IsNullOrEmpty(cbUsers.Text))
            {
                MsgWindow.Show(this, MessageText.UserInputNick);
                return;
            }


            // Logins longer than 1024 characters are cut to 1024 before the lookup and the login
            // attempt.
            if (cbUsers.Text.Length > 1024)
                cbUsers.Text = cbUsers.Text.Substring(0, 1024);

            Instructor instructor;
            try
            {
                // Looks for a methodist with this login and no stored password. Any exception from
                // the service is treated as no match.
                instructor = InstructorService.GetInstructorsList()
                        .FirstOrDefault(i => i.Nick == cbUsers.Text && i.UserType == (Int32) UserTypesEnum.Methodist &&
                                             i.Password == null);
            }
            catch
            {

                instructor = null;
            }

            if (instructor != null)
            {
                // A null password means the account must set one first. If the change dialog
                // returns false, the login stops; otherwise the new password is copied into the
                // box so that TryLogin uses it.
                if (!UserNewPassword.ChangePassword(this, instructor, false, MessageText.UserChangePasswordInfo)) return;
                tbPassw.Password = instructor.Password;
            }
            else if (string.IsNullOrEmpty(tbPassw.Password))
            {
                MsgWindow.Show(this, MessageText.UserInputPassword);
                return;
            }

            _loggedInUser = InstructorService.TryLogin(cbUsers.Text, tbPassw.Password,
                UserTypesEnum.Methodist);

            // A non-null result counts as a successful login and ends the dialog with true.
            if (_loggedInUser != null)
            {
                DialogResult = true;
                return;
            }

            MsgWindow.Show(this, MessageText.UserNoExist);
        }

        public static Boolean ExecuteAuthorize()
        {
            var frm = new LoginForm();
            if (frm.ShowDialog() == true)
            {
                // Listeners receive the logged-in instructor; on failure, only the login text is
                // published.
                App.Current.EventAggregator.GetEvent<UserLoggedInEvent>().Publish(frm._loggedInUser);
                return true;
            }
            App.Current.EventAggregator.GetEvent<UserLoginFailedEvent>().Publish(frm.cbUsers.Text);
            return false;
        }

        private void Btn_NewUser_Click(Object sender, RoutedEventArgs e)
        {
            var editUserForm = new EditUserForm { Owner = this };
            // A fresh Guid makes EditUserForm insert this object rather than update a stored one.
            var newUser = new Instructor
                              {
                                  Id = Guid.NewGuid(),
                                  SavePassword = 0,
                                  UserType = (Int32) UserTypesEnum.Methodist
                              };
            editUserForm.DataContext = newUser;
            // If the dialog is cancelled, nothing is refreshed or prefilled.
            if (editUserForm.ShowDialog() != true) return;

            UpdateUsers();
            // After the save, the list is reloaded and the new account's type, login and password
            // are prefilled, so Enter can log it in directly.
            cbUserType.SelectedValue = newUser.UserType;
            cbUsers.Text = newUser.Nick;
            tbPassw.Password = newUser.Password;
        }

        private void btn_min_Click(Object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Border_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void cbUsers_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            // A typed password is cleared whenever a different account is picked.
            tbPassw.Password = string.Empty;
        }

        private void tbPassw_GotFocus(Object sender, RoutedEventArgs e)
        {
            (sender as PasswordBox).SelectAll();
        }

        private void Window_Activated(Object sender, EventArgs e)
        {

        }
    }
}
