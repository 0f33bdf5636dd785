/*
 * Edits one Instructor record taken from the control's DataContext, with labels set from the
 * language table. Save checks the text boxes, then commits the binding group and stores the
 * record, adding it first when its id is not yet in the entity set. Cancel and collapsing the
 * expander refresh the fields from the bound record. Delete and password reset each ask for
 * confirmation before writing to the database, and delete then raises UserDeleted.
 */
using Common;
using Common.NetExam;
using NetExam.DataAccess.DB;
using NetExam.DataAccess.DB.Entities;
using NetExam.DB;
using NetExam.Forms;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace NetExam.Controls.Admin
{
    /// <summary>
    /// Логика взаимодействия для UserContainer.xaml
    /// </summary>
    public partial class UserContainer : UserControl
    {
        /// <summary>
        /// Возникает когда пользователь был удален
        /// </summary>
        public event EventHandler UserDeleted;

        public UserContainer()
        {
            InitializeComponent();

            BtnDel.Content = Common.Language.Instance.Get("UserContainer.Del", "x");
            txtResetPassword.Text = Common.Language.Instance.Get("UserContainer.ResetPassword", "Сбросить пароль пользователя");
            txFirstName.Text = Common.Language.Instance.Get("UserContainer.FirstName", "Фамилия:");
            txLastName.Text = Common.Language.Instance.Get("UserContainer.LastName", "Имя:");
            txMidName.Text = Common.Language.Instance.Get("UserContainer.MidName", "Отчество:");
            txJobTitle.Text = Common.Language.Instance.Get("UserContainer.JobTitle", "Должность:");
            txJobStatus.Text = Common.Language.Instance.Get("UserContainer.JobStatus", "Звание:");
            txWorkPlace.Text = Common.Language.Instance.Get("UserContainer.WorkPlace", "Место работы:");
            txNick.Text = Common.Language.Instance.Get("UserContainer.Nick", "Имя учетной записи:");
            BtnSave.Content = Common.Language.Instance.Get("UserContainer.Save", "Сохранить");
            BtnCancel.Content = Common.Language.Instance.Get("UserContainer.Cancel", "Отменить");
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The checks below read the text boxes rather than this record, because the bound
            // values reach the record only at CommitEdit.
            Instructor curUser = this.DataContext as Instructor;

            // Checks run in form order and stop at the first failure, focusing that box so the
            // user lands on the field to fix. Whitespace-only input counts as empty.
            if (string.IsNullOrEmpty(tbFirstName.Text.Trim()))
            {
                tbFirstName.Focus();
                MsgWindow.Show(MessageText.UserInputFirstName,"",MsgWindowType.Informaton);
                return;
            }

            if (string.IsNullOrEmpty(tbLastName.Text.Trim()))
            {
                tbLastName.Focus();
                MsgWindow.Show(MessageText.UserInputLastName, "", MsgWindowType.Informaton);
                return;
            }
            if (string.IsNullOrEmpty(tbMidName.Text.Trim()))
            {
                tbMidName.Focus();
                MsgWindow.Show(MessageText.UserInputMidName, "", MsgWindowType.Informaton);
                return;
            }

            if (string.IsNullOrEmpty(tbNick.Text.Trim()))
            {
                tbNick.Focus();
                MsgWindow.Show(MessageText.UserInputNick, "", MsgWindowType.Informaton);
                return;
            }

            // The comparison is done after trimming and is case-sensitive, so only the exact
            // lower-case text admin is refused.
            if (tbNick.Text.Trim() == "admin")
            {
                tbNick.Focus();
                MsgWindow.Show(MessageText.UserNoNameAdmin, "", MsgWindowType.Informaton);
                return;
            }

            // Uniqueness is scoped to the same UserType and excludes the record itself by id.
            // Re-saving a record without renaming it therefore passes.
            if (Database.Instructors.Any(i => i.UserType == curUser.UserType && i.nick == tbNick.Text && i.id != curUser.id))
            {
                tbNick.Focus();
                MsgWindow.Show(MessageText.UserAlredyExist, "", MsgWindowType.Informaton);
                return;
            }
            // Edits are pushed into the Instructor only after every check passes, so a rejected
            // save leaves the record unchanged.
            bindingGroups.CommitEdit();
            // A record whose id is not found in the set is new and must be added before
            // SaveChanges.
            if (!Database.Entity.Instructors.Any(i => i.id == curUser.id))
            {
                Database.Entity.Instructors.AddObject(curUser);                
            }

            Database.Entity.SaveChanges();

            expanderMain.IsExpanded = false;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Re-reads every binding from the record, which discards typed edits that were never
            // committed.
            this.bindingGroups.BindingExpressions.ToList().ForEach(b => { b.UpdateTarget(); });
            expanderMain.IsExpanded = false;
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            // Only an explicit true from the question dialog deletes; false or null leaves the
            // record in place.
            if (MsgWindow.Show(MessageText.UserDelete, "", MsgWindowType.Question) == true)
            {
                Instructor curUser = this.DataContext as Instructor;
                Database.Entity.Instructors.DeleteObject(curUser);                
                Database.Entity.SaveChanges();

                // The event is raised only after SaveChanges has stored the deletion.
                if (UserDeleted != null)
                {
                    UserDeleted(this, EventArgs.Empty);
                }
            }
        }

        private void BtnResetPassword_Click(object sender, RoutedEventArgs e)
        {
            // The reset sets password to null and saves at once, separately from the Save button.
            if (MsgWindow.Show(Common.Language.Instance.Get("UserContainer.WantResetPassword","Вы действительно хотите сбросить пароль данного пользователя?"), "", MsgWindowType.Question) == true)
            {
                (this.DataContext as Instructor).password = null;
                Database.Entity.SaveChanges();
            }
        }

        private void expanderMain_Collapsed(object sender, RoutedEventArgs e)
        {
            // Does the same refresh as Cancel, so closing the expander also drops uncommitted
            // edits.
            this.bindingGroups.BindingExpressions.ToList().ForEach(b => b.UpdateTarget());
        }
    }
}
