/*
 * Login dialog that lists the accounts stored for the chosen user type and checks the entered name
 * and password through Database.InvalidateUser. A true result sets DialogResult, which closes the
 * dialog, and ExecuteeAuthorize then reports success to its caller. An account found with a null
 * password must first get a new one through UserNewPassword.ChangePassword. The new-user button
 * opens EditUserForm and then preselects the created account in the list.
 */
using Common;
using Common.NetExam;
using NetExam.DataAccess.DB.Entities;
using NetExam.DB;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NetExam.Forms
{
    /// <summary>
    /// Логика взаимодействия для LoginForm.xaml
    /// </summary>
    public partial class LoginForm : Window
    {
        public LoginForm()
        {
            InitializeComponent();

            #region локализация

            Btn_NewUser.Content = Common.Language.Instance.Get("LoginForm.NewUser", "Новый пользователь");          
            txTypeUser.Text = Common.Language.Instance.Get("LoginForm.TypeUser", "Тип пользователя:");
            txLogin.Text = Common.Language.Instance.Get("LoginForm.Login", "Имя учетной записи:");
            txPassword.Text = Common.Language.Instance.Get("LoginForm.Password", "Пароль:");
            Btn_Enter.Content = Common.Language.Instance.Get("LoginForm.Enter", "Войти");
            txAuthUser.Text = Common.Language.Instance.Get("LoginForm.AuthUser", "Авторизация пользователя");
            btn_close.Content = Common.Language.Instance.Get("LoginForm.Close", "x");
            btn_min.Content = Common.Language.Instance.Get("LoginForm.Min", "_");

            #endregion

            this.Title = MainWindow.MainWindowTitle;
            // Selecting the first user type keeps SelectedValue from being null, which matters
            // because UpdateUsers and Btn_Enter_Click cast it straight to int.
            cbUserType.SelectedIndex = 0;
        }

        /// <summary>
        /// Изменилась группа (Администратор или Пользователь)
        /// </summary>
        private void UserType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any exception from the query or from the SelectedValue cast is swallowed, which
            // leaves the list and fields as they were.
            try
            {
                UpdateUsers();
                cbUsers.Text = string.Empty;
                tbPassw.Password = string.Empty;
            }
            catch
            {
            }
        }

        public void UpdateUsers()
        {
            // ToList runs the query once, so the combo box holds a snapshot that only changes when
            // this method runs again.
            cbUsers.ItemsSource = Database.Entity.Instructors.Where(i => i.UserType == (int)cbUserType.SelectedValue).ToList();
        }

        private void Btn_Enter_Click(object sender, RoutedEventArgs e)
        {
            // Text is checked rather than the selected item, so a typed account name is accepted
            // too.
            if (string.IsNullOrEmpty(cbUsers.Text))
            {
                MsgWindow.Show(this, MessageText.UserInputNick, "", MsgWindowType.Informaton);
                return;
            }
            var userTypeIndex = (int)cbUserType.SelectedValue;
            // Only an account of this type whose password is still null matches here; such an
            // account must set a password before it can log in.
            var user = Database.Entity.Instructors.FirstOrDefault(i => i.nick == cbUsers.Text && i.UserType == userTypeIndex && i.password == null);
            if (user != null)
            {
                // If the password change is cancelled or fails, login stops; otherwise the stored
                // password is copied into the box so the check below uses it.
                if (!UserNewPassword.ChangePassword(this, user, false, MessageText.UserChangePasswordInfo))
                    return;

                tbPassw.Password = user.password;
            }
            else if (string.IsNullOrWhiteSpace(tbPassw.Password))
            {
                MsgWindow.Show(this, MessageText.UserInputPassword, "", MsgWindowType.Informaton);
                return;
            }

            // Setting DialogResult to true closes the modal dialog, and this makes
            // ExecuteeAuthorize return true.
            if (Database.InvalidateUser(cbUsers.Text, tbPassw.Password, (UserTypesEnum)userTypeIndex))
            {
                DialogResult = true;
            }
            else
                MsgWindow.Show(this, MessageText.UserNoExist, "", MsgWindowType.Informaton);
        }

        public static bool ExecuteeAuthorize()
        {
            LoginForm windowLogin = new LoginForm();

            // ShowDialog returns null or false when the window closes any other way, so only an
            // explicit true counts as logged in.
            var res = windowLogin.ShowDialog();
            return res == true;
        }

        private void Btn_NewUser_Click(object sender, RoutedEventArgs e)
        {
            EditUserForm editUserForm = new EditUserForm { Owner = this };
            // The editor works on this object through its DataContext, so after it closes newUser
            // holds the values read below.
            var newUser = new Instructor { id = Guid.NewGuid(), savepasw = 0 };
            editUserForm.DataContext = newUser;
            var res = editUserForm.ShowDialog();
            if (res != null && res == true)
            {
                // обновляем список пользователей и выделяем только что созданного
                UpdateUsers();
                // The type is set before the name and password so that, if
                // UserType_SelectionChanged clears those fields, they are filled again afterwards.
                cbUserType.SelectedValue = newUser.UserType;
                cbUsers.Text = newUser.nick;
                tbPassw.Password = newUser.password;

            }
        }

        private void btn_min_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, which this event guarantees.
            DragMove();
        }

    
        private void cbUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing another account discards any password typed for the previous one.
            tbPassw.Password = string.Empty;
        }

        /// <summary>
        /// Selecting all means that typing replaces the old password instead of appending to it.
        /// </summary>
        private void tbPassw_GotFocus(object sender, RoutedEventArgs e)
        {
            ((PasswordBox)sender).SelectAll();
        }
    }
}
