/*
 * Edits or creates one Instructor record that the caller sets as the window's DataContext. The
 * constructor fills every label and button from the language table, falling back to built-in
 * Russian text. On save, the fields are checked in a fixed order and the first failure stops the
 * save, focuses the offending control and shows a message. Only after all checks pass are the
 * bound values committed, the password copied in and the record inserted if new and saved. The
 * window can be dragged by its grid and closed without saving.
 */
using Common;
using Common.NetExam;
using NetExam.DataAccess.DB;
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
    /// Логика взаимодействия для EditUserForm.xaml
    /// </summary>
    public partial class EditUserForm : Window
    {
        public EditUserForm()
        {
            InitializeComponent();
            #region локализация

            // Each Get call takes a lookup key and a default string that is used when the key has
            // no translation.
            txUserType.Text = Common.Language.Instance.Get("EditUserForm.UserType", "Тип пользователя");
            txLogin.Text = Common.Language.Instance.Get("EditUserForm.Login", "Имя учетной записи:");
            txPassword.Text = Common.Language.Instance.Get("EditUserForm.Password", "Пароль:");
            txRepeatPassword.Text = Common.Language.Instance.Get("EditUserForm.RepeatPassword", "Подтверждение пароля:");
            txFirstName.Text = Common.Language.Instance.Get("EditUserForm.FirstName", "Фамилия:");
            txLastName.Text = Common.Language.Instance.Get("EditUserForm.LastName", "Имя:");
            txMidName.Text = Common.Language.Instance.Get("EditUserForm.MidName", "Отчество:");
            txJobTitle.Text = Common.Language.Instance.Get("EditUserForm.JobTitle", "Должность:");
            txJobStatus.Text = Common.Language.Instance.Get("EditUserForm.JobStatus", "Звание:");
            txWorkPlace.Text = Common.Language.Instance.Get("EditUserForm.WorkPlace", "Место работы:");
            btSave.Content = Common.Language.Instance.Get("EditUserForm.Save", "Сохранить");
            btCancel.Content = Common.Language.Instance.Get("EditUserForm.Cancel", "Отменить");
            btn_close.Content = Common.Language.Instance.Get("EditUserForm.Close", "x");
            txEnterData.Text = Common.Language.Instance.Get("EditUserForm.EnterData", "Введите данные пользователя");
            txField.Text = Common.Language.Instance.Get("EditUserForm.Field", "Поля, обязательные для заполнения");

            #endregion
        }

        /// <summary>
        /// Each check returns early, so the user fixes one problem per click; the order of the
        /// checks sets which message they see first.
        /// </summary>
        private void BtnCreate_Click(object sender, RoutedEventArgs e)
        {
            if (cbUserType.SelectedIndex == -1)
            {
                cbUserType.Focus();
                MsgWindow.Show(this, MessageText.UserInputUserType, "", MsgWindowType.Informaton);
                return;
            }
            if (string.IsNullOrEmpty(tbNick.Text.Trim()))
            {
                tbNick.Focus();
                MsgWindow.Show(this, MessageText.UserInputNick, "", MsgWindowType.Informaton);
                return;
            }
            // DataContext must already hold an Instructor, because its id is read here and the
            // record is saved below.
            var editedId = (DataContext as Instructor).id;
            // A nick only clashes with another record of the same user type; the edited record is
            // excluded by id. For example, nick "ivanov" may exist once as each user type.
            if (Database.Instructors.Any(i => i.nick == tbNick.Text.Trim() && i.UserType == (int)cbUserType.SelectedValue && i.id != editedId))
            {
                tbNick.Focus();
                MsgWindow.Show(this, MessageText.UserAlredyExist, "", MsgWindowType.Informaton);
                return;
            }
            else
            if(tbNick.Text.Trim()== "admin")
            {
                tbNick.Focus();
                MsgWindow.Show(this, MessageText.UserNoNameAdmin, "", MsgWindowType.Informaton);
                return;
            }
            // Passwords are compared as typed, with no trimming, unlike the text fields.
            if (string.IsNullOrEmpty(tbPassword.Password))
            {
                tbPassword.Focus();
                MsgWindow.Show(this, MessageText.UserInputPassword, "", MsgWindowType.Informaton);
                return;
            }
            if (string.IsNullOrEmpty(tbPasswordVerifed.Password))
            {
                tbPasswordVerifed.Focus();
                MsgWindow.Show(this, MessageText.UserInputPasswordVerifed, "", MsgWindowType.Informaton);
                return;
            }
            if (tbPassword.Password != tbPasswordVerifed.Password)
            {
                tbPassword.Focus();
                MsgWindow.Show(this, MessageText.UserInputPasswordVerifedError, "", MsgWindowType.Informaton);
                return;
            }
            if (string.IsNullOrEmpty(tbFirstName.Text.Trim()))
            {
                tbFirstName.Focus();
                MsgWindow.Show(this, MessageText.UserInputFirstName, "", MsgWindowType.Informaton);
                return;
            }
            if (string.IsNullOrEmpty(tbLastName.Text.Trim()))
            {
                tbLastName.Focus();
                MsgWindow.Show(this, MessageText.UserInputLastName, "", MsgWindowType.Informaton);
                return;
            }
            if (string.IsNullOrEmpty(tbMidName.Text.Trim()))
            {
                tbMidName.Focus();
                MsgWindow.Show(this, MessageText.UserInputMidName, "", MsgWindowType.Informaton);
                return;
            }

            // SelectedValue is cast to int, so the combo box must supply integer values for user
            // types.
            bool isAdmin = (int)cbUserType.SelectedValue == (int)UserTypesEnum.Administrator;

            // Job title and rank are required only for administrators; for other types they may
            // stay empty.
            if(isAdmin && string.IsNullOrWhiteSpace(tbJobTitle.Text))
            {
                tbJobTitle.Focus();
                MsgWindow.Show(this, MessageText.UserInputJobTitle, "", MsgWindowType.Informaton);
                return;
            }
            if (isAdmin && string.IsNullOrWhiteSpace(tbJobStatus.Text))
            {
                tbJobStatus.Focus();
                MsgWindow.Show(this, MessageText.UserInputJobStatus, "", MsgWindowType.Informaton);
                return;
            }

            // Pushes the bound text box values into the Instructor; until this call the entity
            // still holds its old values.
            bindingGroups.CommitEdit();

            var curUser = DataContext as Instructor;
            // The password box is not bound, so its value is copied to the entity by hand after
            // the commit.
            curUser.password = tbPassword.Password;

            // A record whose id is not yet stored is new and must be added to the context; an
            // existing one is already tracked, so saving writes its changes.
            if (!Database.Entity.Instructors.Any(i=> i.id == curUser.id))
            {
                Database.Entity.Instructors.AddObject(curUser);
            }

            Database.Entity.SaveChanges();

            // Setting DialogResult closes the dialog and makes ShowDialog return true to the
            // caller.
            DialogResult = true;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the borderless window be moved by dragging its grid with the left mouse button.
            DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Closes without saving; values already typed are not committed, because CommitEdit is
            // never reached.
            DialogResult = false;
        }
    }
}
