/*
 * Code-behind for an expandable editor of one instructor account bound as the DataContext. The
 * constructor resolves the instructor service and fills labels and buttons from the localization
 * service, with Russian fallbacks. Edits stay in the controls until Save passes validation and
 * commits the binding group into the entity, which is then handed to the service and saved. Cancel
 * and collapsing re-read the entity into the controls, while Delete and password reset ask for
 * confirmation first.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.WPF.Extensions;
using Dorleria.Toolkit.WPF.Localization;
using Catel.IoC;

namespace Dorleria.NetExam.Controls.Admin
{
    using Instructor = Dorleria.NetExam.DB.Entities.Instructor;

    /// <summary>
    ///     Логика взаимодействия для UserContainer.xaml
    /// </summary>
    public partial class UserContainer : UserControl
    {
        private readonly IInstructorService _instructorService;

        public UserContainer()
        {
            _instructorService = Catel.IoC.ServiceLocator.Default.ResolveType<IInstructorService>();

            InitializeComponent();
            BtnDel.Content = LocalizationService.Instance.GetValueOrDefault("UserContainer.Del", "x");
            txtResetPassword.Text = LocalizationService.Instance.GetValueOrDefault("UserContainer.ResetPassword",
                "Сбросить пароль пользователя");
            txFirstName.Text = LocalizationService.Instance.GetValueOrDefault("UserContainer.FirstName", "Фамилия:");
            txLastName.Text = LocalizationService.Instance.GetValueOrDefault("UserContainer.LastName", "Имя:");
            txMidName.Text = LocalizationService.Instance.GetValueOrDefault("UserContainer.MidName", "Отчество:");
            txJobTitle.Text = LocalizationService.Instance.GetValueOrDefault("UserContainer.JobTitle", "Должность:");
            txJobStatus.Text = LocalizationService.Instance.GetValueOrDefault("UserContainer.JobStatus", "Звание:");
            txWorkPlace.Text = LocalizationService.Instance.GetValueOrDefault("UserContainer.WorkPlace",
                "Место работы:");
            txNick.Text = LocalizationService.Instance.GetValueOrDefault("UserContainer.Nick",
                "Имя учетной записи:");
            BtnSave.Content = LocalizationService.Instance.GetValueOrDefault("UserContainer.Save", "Сохранить");
            BtnCancel.Content = LocalizationService.Instance.GetValueOrDefault("UserContainer.Cancel", "Отменить");
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, focusing the offending box. The
        /// first, last and middle names and the nick must be non-blank after trimming, and the nick
        /// must not be an admin name per IsAdmin. No other instructor of the same user type may
        /// already use the nick.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            var curUser = DataContext as Instructor;
            if (curUser == null)
                return;

            if (String.IsNullOrEmpty(tbFirstName.Text.Trim()))
            {
                tbFirstName.Focus();
                MsgWindow.Show(MessageText.UserInputFirstName, "", MsgWindowType.OK);
                return;
            }

            if (String.IsNullOrEmpty(tbLastName.Text.Trim()))
            {
                tbLastName.Focus();
                MsgWindow.Show(MessageText.UserInputLastName, "", MsgWindowType.OK);
                return;
            }

            if (String.IsNullOrEmpty(tbMidName.Text.Trim()))
            {
                tbMidName.Focus();
                MsgWindow.Show(MessageText.UserInputMidName, "", MsgWindowType.OK);
                return;
            }

            if (String.IsNullOrEmpty(tbNick.Text.Trim()))
            {
                tbNick.Focus();
                MsgWindow.Show(MessageText.UserInputNick, "", MsgWindowType.OK);
                return;
            }

            if (_instructorService.IsAdmin(tbNick.Text.Trim()))
            {
                tbNick.Focus();
                MsgWindow.Show(MessageText.UserNoNameAdmin, "", MsgWindowType.OK);
                return;
            }

            // The current record is excluded by Id, so keeping an unchanged nick does not clash
            // with itself.
            if (_instructorService.GetInstructorsList((UserTypesEnum) curUser.UserType).Any(i => i.Nick == tbNick.Text && i.Id != curUser.Id))
            {
                tbNick.Focus();
                MsgWindow.Show(MessageText.UserAlredyExist, "", MsgWindowType.OK);
                return;
            }

            // Bound values reach the entity only here, after every check has passed, so a rejected
            // save leaves curUser untouched.
            bindingGroups.CommitEdit();
            _instructorService.AddInstructor(curUser);
            _instructorService.SaveChanges();

            expanderMain.IsExpanded = false;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // UpdateTarget pushes the entity's values back into each control, discarding edits not
            // yet committed.
            bindingGroups.BindingExpressions.ToList().ForEach(b => b.UpdateTarget());
            expanderMain.IsExpanded = false;
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            // After confirmation the instructor is removed and saved, then UpdateDada is called on
            // the first AdminPage found among the ancestors so the page refreshes.
            if (MsgWindow.Show(MessageText.UserDelete, "", MsgWindowType.OKCancel) == true)
                (DataContext as Instructor).Do(x =>
                {
                    _instructorService.RemoveInstructor(x);
                    _instructorService.SaveChanges();

                    this.Ancestors<AdminPage>().FirstOrDefault().Do(t => { t.UpdateDada(); });
                });
        }

        private void BtnResetPassword_Click(object sender, RoutedEventArgs e)
        {
            if (MsgWindow.Show(LocalizationService.Instance.GetValueOrDefault("UserContainer.WantResetPassword", "Вы действительно хотите сбросить пароль данного пользователя?"), "", MsgWindowType.OKCancel) == true)
            {
                (DataContext as Instructor)
                    .Do(x =>
                        {
                            // Clears the stored password on the entity; the SaveChanges below
                            // persists it.
                            x.Password = null;
                        });

                _instructorService.SaveChanges();
            }
                
        }

        private void expanderMain_Collapsed(object sender, RoutedEventArgs e)
        {
            // Same revert as Cancel, so closing the expander by hand also drops unsaved edits.
            bindingGroups.BindingExpressions.ToList().ForEach(b => b.UpdateTarget());
        }
    }
}
