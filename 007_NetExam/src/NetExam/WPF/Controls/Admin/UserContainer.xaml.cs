/*
 * Edits the Instructor held in DataContext. Save validates the text boxes and commits the binding
 * group into the entity. It inserts the entity when the service's list has no item with its Id,
 * then saves. Cancel, and collapsing the expander, reload the controls from the entity and drop
 * unsaved edits. Delete asks for confirmation, removes the entity and publishes
 * UserListChangedEvent so subscribers can refresh. Password reset sets Password to null after
 * confirmation and saves.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common;
using Common.NetExam;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.NetExam.Shared;
using Dorleria.Toolkit.Patterns.EventAggregator;
using NetExam.Events;
using Microsoft.Practices.Unity;
using Dorleria.IA_Testing;
using System.Windows.Controls.Primitives;

namespace NetExam.Controls
{
    /// <summary>
    /// UserContainer.xaml
    /// </summary>
    public partial class UserContainer : UserControl
    {
        [Dependency]
        public IInstructorService InstructorService { get; set; }

        [Dependency]
        public IEventAggregator EventAggregator { get; set; }

        public UserContainer()
        {
            // Called before InitializeComponent and before the injected properties are used by any
            // handler.
            this.BuildUp();

            InitializeComponent();

            // Each label uses a localized value for its key, or the given default when the key has
            // none.
            BtnDel.Content = Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("UserContainer.Del", "x");

            txtResetPassword.Text = Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("UserContainer.ResetPassword", "Сбросить пароль пользователя");
            txFirstName.Text = Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("UserContainer.FirstName", "Фамилия:");
            txLastName.Text = Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("UserContainer.LastName", "Имя:");
            txMidName.Text = Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("UserContainer.MidName", "Отчество:");
            txJobTitle.Text = Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("UserContainer.JobTitle", "Должность:");
            txJobStatus.Text = Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("UserContainer.JobStatus", "Звание:");
            txWorkPlace.Text = Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("UserContainer.WorkPlace", "Место работы:");
            txNick.Text = Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("UserContainer.Nick", "Имя учетной записи:");

            BtnSave.Content = Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("UserContainer.Save", "Сохранить");
            BtnCancel.Content = Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("UserContainer.Cancel", "Отменить");
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            var curUser = DataContext as Instructor;

            // The text is trimmed first, so a value of only spaces is rejected. Each failed check
            // focuses its box and returns before anything is committed or saved.
            if(string.IsNullOrEmpty(tbFirstName.Text.Trim()))
            {
                tbFirstName.Focus();
                MsgWindow.Show(MessageText.UserInputFirstName);
                return;
            }

            if(string.IsNullOrEmpty(tbLastName.Text.Trim()))
            {
                tbLastName.Focus();
                MsgWindow.Show(MessageText.UserInputLastName);
                return;
            }

            if(string.IsNullOrEmpty(tbMidName.Text.Trim()))
            {
                tbMidName.Focus();
                MsgWindow.Show(MessageText.UserInputMidName);
                return;
            }

            if(string.IsNullOrEmpty(tbNick.Text.Trim()))
            {
                tbNick.Focus();
                MsgWindow.Show(MessageText.UserInputNick);
                return;
            }

            // The trimmed nick may not equal the reserved admin login.
            if (tbNick.Text.Trim() == Common.Common.AdminLogin)
            {
                tbNick.Focus();
                MsgWindow.Show(MessageText.UserNoNameAdmin);
                return;
            }

            // Nicks must be unique only within the same UserType. The user's own Id is excluded,
            // so re-saving an unchanged nick passes.
            if (InstructorService.GetInstructorsList()
                .Any(i => i.UserType == curUser.UserType && i.Nick == tbNick.Text && i.Id != curUser.Id))
            {
                tbNick.Focus();
                MsgWindow.Show(MessageText.UserAlredyExist);
                return;
            }

            // Pushes the edited control values into the bound Instructor, and only after every
            // check has passed.
            bindingGroups.CommitEdit();

            // An Instructor whose Id does not appear in the list is treated as new and inserted.
            // For example, with Id 5 absent, Insert runs and then SaveChanges. An existing entity
            // is only saved.
            if (InstructorService.GetInstructorsList().All(i => i.Id != curUser.Id))
            {
                InstructorService.Insert(curUser);
            }

            InstructorService.SaveChanges();

            // Collapsing the editor also fires expanderMain_Collapsed, which refreshes the
            // controls from the now-saved entity.
            expanderMain.IsExpanded = false;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // UpdateTarget copies each bound source value back into its control, discarding edits
            // that were not committed.
            bindingGroups.BindingExpressions.ToList()
                .ForEach(b => b.UpdateTarget());

            expanderMain.IsExpanded = false;
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            if (MsgWindow.Show(MessageText.UserDelete, "", MsgWindowType.Confirm) == true)
            {
                var entity = DataContext as Instructor;

                InstructorService.Delete(entity);
                // Subscribers learn of the removal through the event, so this control needs no
                // reference to the list that shows it.
                EventAggregator.GetEvent<UserListChangedEvent>().Publish();
            }
        }


        private void BtnResetPassword_Click(object sender, RoutedEventArgs e)
        {
            if (MsgWindow.Show(Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("UserContainer.WantResetPassword", "Вы действительно хотите сбросить пароль данного пользователя?"), "", MsgWindowType.Confirm) != true) return;

            var curUser = DataContext as Instructor;
            // A null password marks the reset; SaveChanges persists it.
            curUser.Password = null;
            InstructorService.SaveChanges();
        }

        private void expanderMain_Collapsed(object sender, RoutedEventArgs e)
        {
            // Collapsing without Save discards edits the same way Cancel does.
            bindingGroups.BindingExpressions.ToList().ForEach(b => b.UpdateTarget());
        }
    }
}
