/*
 * Collects and validates the details of a methodist account in a dialog, then stores it through
 * the injected instructor service. The caller supplies an Instructor as DataContext. The bound
 * fields are written back by the binding group only after every check has passed, and then the
 * password and user type are set from code. The create handler inserts the record when no stored
 * instructor has its Id, saves changes and closes with DialogResult true. The close button ends
 * the dialog with false.
 */
using Common;
using Dorleria.IA_Testing;
using Dorleria.Toolkit.WPF.Localization;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.NetExam.Shared;
using Common.NetExam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.Unity;

namespace NetExam.Forms
{
    /// <summary>
    /// Логика взаимодействия для EditUserForm.xaml
    /// </summary>
    public partial class EditUserForm : Window
    {
        /// <summary>
        /// Filled by BuildUp in the constructor through Unity property injection; every button
        /// handler depends on it being set.
        /// </summary>
        [Dependency]
        public IInstructorService InstructorService { get; set; }

        public EditUserForm()
        {
            // Injects InstructorService through its Unity Dependency attribute before the controls
            // are built.
            this.BuildUp();
            InitializeComponent();


            // Each caption is looked up by key in the localization service, with the Russian text
            // as the fallback when the key has no value.
            txUserType.Text = LocalizationService.Instance.GetValueOrDefault("EditUserForm.UserType", "Тип пользователя");
            txLogin.Text = LocalizationService.Instance.GetValueOrDefault("EditUserForm.Login", "Имя учетной записи:");
            txPassword.Text = LocalizationService.Instance.GetValueOrDefault("EditUserForm.Password", "Пароль:");
            txRepeatPassword.Text = LocalizationService.Instance.GetValueOrDefault("EditUserForm.RepeatPassword", "Подтверждение пароля:");
            txFirstName.Text = LocalizationService.Instance.GetValueOrDefault("EditUserForm.FirstName", "Фамилия:");
            txLastName.Text = LocalizationService.Instance.GetValueOrDefault("EditUserForm.LastName", "Имя:");
            txMidName.Text = LocalizationService.Instance.GetValueOrDefault("EditUserForm.MidName", "Отчество:");
            txJobTitle.Text = LocalizationService.Instance.GetValueOrDefault("EditUserForm.JobTitle", "Должность:");
            txJobStatus.Text = LocalizationService.Instance.GetValueOrDefault("EditUserForm.JobStatus", "Звание:");
            txWorkPlace.Text = LocalizationService.Instance.GetValueOrDefault("EditUserForm.WorkPlace", "Место работы:");
            btSave.Content = LocalizationService.Instance.GetValueOrDefault("EditUserForm.Save", "Сохранить");
            btCancel.Content = LocalizationService.Instance.GetValueOrDefault("EditUserForm.Cancel", "Отменить");
            btn_close.Content = LocalizationService.Instance.GetValueOrDefault("EditUserForm.Close", "x");
            txEnterData.Text = LocalizationService.Instance.GetValueOrDefault("EditUserForm.EnterData", "Введите данные пользователя");
            txField.Text = LocalizationService.Instance.GetValueOrDefault("EditUserForm.Field", "Поля, обязательные для заполнения");
        }

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure, focusing the offending
        /// field and showing its message; the Instructor is only changed after all checks pass.
        /// </summary>
        private void BtnCreate_Click(object sender, RoutedEventArgs e)
        {
            var userType = cbUserType.SelectedIndex;

            // Because of the Trim, a login made only of spaces counts as empty.
            if (string.IsNullOrEmpty(tbNick.Text.Trim()))
            {
                tbNick.Focus();
                MsgWindow.Show(this, MessageText.UserInputNick);
                return;
            }

            // The duplicate check compares the trimmed login only against accounts whose UserType
            // is methodist.
            if (InstructorService.GetInstructorsList().Any(i => i.Nick == tbNick.Text.Trim() && i.UserType == (Int32)UserTypesEnum.Methodist))
            {
                tbNick.Focus();
                MsgWindow.Show(this, MessageText.UserAlredyExist);
                return;
            }


            // The administrator login is reserved and cannot be taken by a new methodist.
            if (tbNick.Text.Trim() == Common.Common.AdminLogin)
            {
                tbNick.Focus();
                MsgWindow.Show(this, MessageText.UserNoNameAdmin);
                return;
            }

            if (string.IsNullOrEmpty(tbPassword.Password))
            {
                tbPassword.Focus();
                MsgWindow.Show(this, MessageText.UserInputPassword);
                return;
            }

            if (string.IsNullOrEmpty(tbPasswordVerifed.Password))
            {
                tbPasswordVerifed.Focus();
                MsgWindow.Show(this, MessageText.UserInputPasswordVerifed);
                return;
            }

            // The two passwords are compared as typed, without trimming, so a trailing space makes
            // them differ.
            if (tbPassword.Password != tbPasswordVerifed.Password)
            {
                tbPassword.Focus();
                MsgWindow.Show(this, MessageText.UserInputPasswordVerifedError);
                return;
            }

            if (string.IsNullOrEmpty(tbFirstName.Text.Trim()))
            {
                tbFirstName.Focus();
                MsgWindow.Show(this, MessageText.UserInputFirstName);
                return;
            }

            if (string.IsNullOrEmpty(tbLastName.Text.Trim()))
            {
                tbLastName.Focus();
                MsgWindow.Show(this, MessageText.UserInputLastName);
                return;
            }

            if (string.IsNullOrEmpty(tbMidName.Text.Trim()))
            {
                tbMidName.Focus();
                MsgWindow.Show(this, MessageText.UserInputMidName);
                return;
            }

            Boolean jobDataNotNull = false;
            if (jobDataNotNull && string.IsNullOrWhiteSpace(tbJobTitle.Text))
            {
                tbJobTitle.Focus();
                MsgWindow.Show(this, MessageText.UserInputJobTitle);
                return;
            }

            if (jobDataNotNull && string.IsNullOrWhiteSpace(tbJobStatus.Text))
            {
                tbJobStatus.Focus();
                MsgWindow.Show(this, MessageText.UserInputJobStatus);
                return;
            }

            // CommitEdit writes the binding group's pending values into the DataContext Instructor
            // before the fields below are set from code.
            bindingGroups.CommitEdit();
            var curUser = DataContext as Instructor;
            // A PasswordBox password cannot be bound in WPF, so it is copied here. The type is
            // forced to methodist whatever cbUserType shows.
            curUser.Password = tbPassword.Password;
            curUser.UserType = (Int32)UserTypesEnum.Methodist;
            curUser.JobStatus = null;

            // Inserts only when the Id is not stored yet; for an existing instructor, SaveChanges
            // alone persists the edited object. LoginForm passes a fresh Guid, so its new account
            // takes the insert path.
            if (InstructorService.GetInstructorsList().All(i => i.Id != curUser.Id))
            {
                InstructorService.Insert(curUser);
            }
            InstructorService.SaveChanges();
            // Setting DialogResult closes the modal window and makes ShowDialog return true to the
            // caller.
            DialogResult = true;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove moves the window while the left button is held on the grid; it must be
            // called from a left-button-down handler.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
