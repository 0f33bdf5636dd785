using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NetExam.DataAccess.DB.Entities;
using NetExam.DB;
using Common;
using Common.NetExam;
using SharedNetExam;

namespace NetExam.Forms
{
    /// <summary>
    /// Форма добавления/редактирования кандидата на экзамен
    /// </summary>
    public partial class EditStudentForm : Window
    {
        private EditStudentForm()
        {
            InitializeComponent();
            //Заголовки
            txPersonalDataStudent.Text = Common.Language.Instance.Get("EditStudentForm.PersonalDataStudent", "Личные данные кандидата");
            txLastName.Text = Common.Language.Instance.Get("EditStudentForm.LastName", "Фамилия:");
            txFirstName.Text = Common.Language.Instance.Get("EditStudentForm.FirstName", "Имя:");
            txMiddleName.Text = Common.Language.Instance.Get("EditStudentForm.MiddleName", "Отчество:");
            txBirthday.Text = Common.Language.Instance.Get("EditStudentForm.Birthday", "Дата рождения:");
            txPassportData.Text = Common.Language.Instance.Get("EditStudentForm.PassportData", "Паспортные данные");
            txSeria.Text = Common.Language.Instance.Get("EditStudentForm.Seria", "Серия:");
            txNumber.Text = Common.Language.Instance.Get("EditStudentForm.Number", "Номер:");
            txDate.Text = Common.Language.Instance.Get("EditStudentForm.Date", "Дата выдачи:");
            txOrgTitle.Text = Common.Language.Instance.Get("EditStudentForm.OrgTitle", "Наименование учреждения, выдавшего документ:");
            txCategoryTS.Text = Common.Language.Instance.Get("EditStudentForm.CategoryTS", "Категория ТС:");
            txPersonalNumber.Text = Common.Language.Instance.Get("EditStudentForm.PersonalNumber", "Личный номер:");
            BtnSave.Content = Common.Language.Instance.Get("EditStudentForm.Save", "Сохранить");
            BtnCancel.Content = Common.Language.Instance.Get("EditStudentForm.Cancel", "Отменить");
            txJobPlace.Text = Common.Language.Instance.Get("EditStudentForm.JobPlace", "Место работы");
        }

        public static void EditDialogShow(Student student)
        {
            var form = new EditStudentForm()
            {
                tbOrg = { ItemsSource = Database.DocumentOrganizations },
                DataContext = student,
                Owner = App.Current.MainWindow,
                ShowInTaskbar = false
            };

            form.ShowDialog();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            var msg = string.Empty;

            msg = MessageText.StudentInputName;

            if (string.IsNullOrWhiteSpace(tbLastName.Text))
            {
                MsgWindow.Show(this, msg, "", MsgWindowType.Informaton);
                tbLastName.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(tbFirstName.Text))
            {
                MsgWindow.Show(this, msg, "", MsgWindowType.Informaton);
                tbFirstName.Focus();
                return;
            }

            bindingGroups.CommitEdit();

            Database.Save();

            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
