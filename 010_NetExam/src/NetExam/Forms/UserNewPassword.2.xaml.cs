/*
 * Dialog that sets a new password for an Instructor and saves it through the shared
 * NetExam.DB.Database.Entity context. ChangePassword is the only entry point, because the
 * constructor is private. It binds the instructor as DataContext, puts an optional message in
 * tbInfo, and sets OldPasswordShow. That setting decides whether the old-password row or the info
 * row takes up space. The save handler checks the inputs in a fixed order and closes with true
 * only after SaveChanges returns.
 */
using Common.NetExam;
using NetExam.DataAccess.DB.Entities;
using System.Windows;
using System.Windows.Controls;

namespace NetExam.Forms
{
    /// <summary>
    /// окно смены пароля пользователя 
    /// </summary>
    public partial class UserNewPassword : Window
    {
        private UserNewPassword()
        {
            InitializeComponent();
            txRegister.Text = Common.Language.Instance.Get("UserNewPassword.Register", "Регистрация нового пароля");
            txOldPassword.Text = Common.Language.Instance.Get("UserNewPassword.OldPassword", "Старый пароль");
            txNewPassword.Text = Common.Language.Instance.Get("UserNewPassword.NewPassword", "Новый пароль");
            txRepeatPassword.Text = Common.Language.Instance.Get("UserNewPassword.RepeatPassword", "Подтверждение пароля");
            BtnSavePassword.Content = Common.Language.Instance.Get("UserNewPassword.SavePassword", "Сохранить");
            BtnCancel.Content = Common.Language.Instance.Get("UserNewPassword.Cancel", "Отменить");

        }

        /// <summary>
        /// The old-password row and the info row swap heights. Showing one gives it a star height
        /// and collapses the other to zero.
        /// </summary>
        public bool OldPasswordShow
        {
            get { return rowOldPassword.Height.Value != 0.0; }
            set
            {
                rowOldPassword.Height = value ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
                rowInfo.Height = value ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
            }
        }
        public bool InfoShow
        {
            // Reports whether the info row currently has a nonzero height. OldPasswordShow also
            // changes that height.
            get { return rowInfo.Height.Value != 0.0; }
            set
            {
                rowInfo.Height = value ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
            }
        }


        /// <summary>
        /// показ окна и если результат ок то возвращает тру
        /// </summary>
        /// <param name="owner">родительское окно</param>
        /// <param name="user">инструктор , чей пароль будем менять</param>
        /// <param name="oldPasswordShow">показывать старый пароль</param>
        /// <param name="msg">инфо или ошибки</param>
        public static bool ChangePassword(Window owner, Instructor user, bool oldPasswordShow, string msg = "")
        {
            // The constructor runs before the initializer, so rowOldPassword already exists when
            // OldPasswordShow is assigned.
            var dialog = new UserNewPassword()
            {
                ShowInTaskbar = false,
                OldPasswordShow = oldPasswordShow,
                Owner = owner,
                DataContext = user
            };
            dialog.tbInfo.Text = msg;

            // Returns true only when the save handler set DialogResult to true. Closing any other
            // way gives false.
            return dialog.ShowDialog() == true;
        }

        private void BtnSavePassword_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in this order: new password present, confirmation present, the two match,
            // then the old password if its row is shown. The first failure shows its message and
            // keeps the dialog open.
            if (string.IsNullOrEmpty(this.tbPassword.Password))
            {
                MsgWindow.Show(this, MessageText.UserInputPassword, "", MsgWindowType.Informaton);
                return;
            }
            if (string.IsNullOrEmpty(this.tbPasswordVerifed.Password))
            {
                MsgWindow.Show(this, MessageText.UserInputPasswordVerifed, "", MsgWindowType.Informaton);
                return;
            }
            if (this.tbPassword.Password != this.tbPasswordVerifed.Password)
            {
                MsgWindow.Show(this, MessageText.UserInputPasswordVerifedError, "", MsgWindowType.Informaton);
                return;
            }
            var user = this.DataContext as Instructor;
            if (OldPasswordShow)
            {
                //должен совпадать
                if (tbOldPassword.Password != user.password)
                {
                    MsgWindow.Show(MessageText.UserInputOldPassword, "", MsgWindowType.Informaton);
                    return;
                }
            }
            // The new value is set on the entity before saving. If SaveChanges throws,
            // DialogResult stays unset and the entity keeps the new value in memory.
            user.password = tbPassword.Password;

            NetExam.DB.Database.Entity.SaveChanges();
            DialogResult = true;
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog, and ChangePassword then returns false.
            DialogResult = false;
        }
    }
}
