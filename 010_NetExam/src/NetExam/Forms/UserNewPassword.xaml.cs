/*
 * Lets an instructor set a new password in a modal dialog. The constructor is private, so
 * ChangePassword is the only way to create the window. It binds the Instructor as DataContext,
 * chooses whether the old-password row or the info row is shown, and returns true only when the
 * save handler succeeds. Saving checks the new and repeated passwords, and optionally the old one,
 * then writes the new password to the instructor and calls SaveChanges on the instructor service.
 */
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.WPF.Localization;
using System.Windows;
using Catel.IoC;

namespace Dorleria.NetExam.Forms
{
    public partial class UserNewPassword
    {
        /// <summary>
        /// Resolved in the constructor; only SaveChanges is called on it, after the new password
        /// has been assigned to the instructor object.
        /// </summary>
        private readonly IInstructorService _instructorService;

        private UserNewPassword()
        {
            _instructorService = ServiceLocator.Default.ResolveType<IInstructorService>();
            InitializeComponent();
            txRegister.Text = LocalizationService.Instance.GetValueOrDefault("UserNewPassword.Register", "Регистрация нового пароля");
            txOldPassword.Text = LocalizationService.Instance.GetValueOrDefault("UserNewPassword.OldPassword", "Старый пароль");
            txNewPassword.Text = LocalizationService.Instance.GetValueOrDefault("UserNewPassword.NewPassword", "Новый пароль");
            txRepeatPassword.Text = LocalizationService.Instance.GetValueOrDefault("UserNewPassword.RepeatPassword", "Подтверждение пароля");
            BtnSavePassword.Content = LocalizationService.Instance.GetValueOrDefault("UserNewPassword.SavePassword", "Сохранить");
            BtnCancel.Content = LocalizationService.Instance.GetValueOrDefault("UserNewPassword.Cancel", "Отменить");
        }

        /// <summary>
        /// Visibility is stored in row heights: a row with height 0 is hidden, and a star-sized row
        /// is shown.
        /// </summary>
        public bool OldPasswordShow
        {
            get { return rowOldPassword.Height.Value != 0; }
            set
            {
                rowOldPassword.Height = value ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
                // This setter makes the info row and the old-password row exclusive, because
                // showing one collapses the other.
                rowInfo.Height = value ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
            }
        }

        public bool InfoShow
        {
            // Setting InfoShow changes only rowInfo, so both rows can be visible if
            // OldPasswordShow is also true.
            get { return rowInfo.Height.Value != 0; }
            set
            {
                rowInfo.Height = value ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            }
        }



        public static bool ChangePassword(Window owner, Instructor user, bool oldPasswordShow, string msg = "")
        {
            var passwordEditForm = new UserNewPassword
            {
                ShowInTaskbar = false,
                OldPasswordShow = oldPasswordShow,
                Owner = owner,
                DataContext = user
            };
            // msg goes into the info row, which this setter leaves visible only when
            // oldPasswordShow is false.
            passwordEditForm.tbInfo.Text = msg;
            return passwordEditForm.ShowDialog() == true;
        }

        private void BtnSavePassword_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order and stop at the first failure, which leaves the dialog open
            // for another attempt.
            if (string.IsNullOrEmpty(tbPassword.Password))
            {
                MsgWindow.Show(this, MessageText.UserInputPassword, "", MsgWindowType.Ok);
                return;
            }
            if (string.IsNullOrEmpty(tbPasswordVerifed.Password))
            {
                MsgWindow.Show(this, MessageText.UserInputPasswordVerifed, "", MsgWindowType.Ok);
                return;
            }
            if (tbPassword.Password != tbPasswordVerifed.Password)
            {
                MsgWindow.Show(this, MessageText.UserInputPasswordVerifedError, "", MsgWindowType.Ok);
                return;
            }

            var user = DataContext as Instructor;
            // The old password is checked only when its row is shown, by direct string comparison
            // with the instructor's stored Password.
            if (OldPasswordShow && tbOldPassword.Password != user.Password)
            {
                MsgWindow.Show(MessageText.UserInputOldPassword, "", MsgWindowType.Ok);
                return;
            }
            // Assigns the new password to the DataContext instructor before SaveChanges is called
            // on the service.
            user.Password = tbPassword.Password;
            _instructorService.SaveChanges();
            DialogResult = true;
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)

        {
            // Closes the dialog with false, so ChangePassword returns false and nothing is saved.
            DialogResult = false;
        }
    }
}
