/*
 * Shows a modal window for entering or editing a student's personal, passport, category and job
 * details, bound to the Student passed in. Callers open it through the static EditDialogShow
 * because the constructor is private. The constructor resolves the student service and fills every
 * caption from localization, with the Russian text as fallback. Save checks that last and first
 * names are filled in, commits the binding group to the student and asks the service to persist
 * changes. Cancel closes the window without committing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Catel.IoC;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.WPF.Localization;

namespace Dorleria.NetExam.Forms
{
    /// <summary>
    /// Форма добавления/редактирования кандидата на экзамен
    /// </summary>
    public partial class EditStudentForm : Window
    {
        /// <summary>
        /// Resolved once per form; Save uses it to persist whatever the bound entity now holds.
        /// </summary>
        private readonly IStudentService _studentService;

        private EditStudentForm()
        {
            InitializeComponent();
            _studentService = ServiceLocator.Default.ResolveType<IStudentService>();
            //Заголовки
            txPersonalDataStudent.Text = LocalizationService.Instance.GetValueOrDefault("EditStudentForm.PersonalDataStudent", "Личные данные кандидата");
            txLastName.Text = LocalizationService.Instance.GetValueOrDefault("EditStudentForm.LastName", "Фамилия:");
            txFirstName.Text = LocalizationService.Instance.GetValueOrDefault("EditStudentForm.FirstName", "Имя:");
            txMiddleName.Text = LocalizationService.Instance.GetValueOrDefault("EditStudentForm.MiddleName", "Отчество:");
            txBirthday.Text = LocalizationService.Instance.GetValueOrDefault("EditStudentForm.Birthday", "Дата рождения:");
            txPassportData.Text = LocalizationService.Instance.GetValueOrDefault("EditStudentForm.PassportData", "Паспортные данные");
            txSeria.Text = LocalizationService.Instance.GetValueOrDefault("EditStudentForm.Seria", "Серия:");
            txNumber.Text = LocalizationService.Instance.GetValueOrDefault("EditStudentForm.Number", "Номер:");
            txDate.Text = LocalizationService.Instance.GetValueOrDefault("EditStudentForm.Date", "Дата выдачи:");
            txOrgTitle.Text = LocalizationService.Instance.GetValueOrDefault("EditStudentForm.OrgTitle", "Наименование учреждения, выдавшего документ:");
            txCategoryTS.Text = LocalizationService.Instance.GetValueOrDefault("EditStudentForm.CategoryTS", "Категория ТС:");
            txPersonalNumber.Text = LocalizationService.Instance.GetValueOrDefault("EditStudentForm.PersonalNumber", "Личный номер:");
            BtnSave.Content = LocalizationService.Instance.GetValueOrDefault("EditStudentForm.Save", "Сохранить");
            BtnCancel.Content = LocalizationService.Instance.GetValueOrDefault("EditStudentForm.Cancel", "Отменить");
            txJobPlace.Text = LocalizationService.Instance.GetValueOrDefault("EditStudentForm.JobPlace", "Место работы");
        }

        public static void EditDialogShow(Student student)
        {
            // The organization list comes from a separately resolved service, and the form binds
            // straight to the given entity, so edits land on that same Student object.
            var form = new EditStudentForm()
            {
                tbOrg = { ItemsSource = ServiceLocator.Default.ResolveType<IStudentService>().GetDocumentOrganizations() },
                DataContext = student,
                Owner = App.Current.MainWindow,
                ShowInTaskbar = false
            };

            // Blocks until Save or Cancel sets DialogResult, which closes the modal window.
            form.ShowDialog();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            var msg = string.Empty;

            // Both name checks show this same message, and focus moves to the empty field.
            msg = MessageText.StudentInputName;

            // Checks read the text boxes, not the student, because the edits are not committed
            // yet.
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

            // Pushes the held edits into the student only after both names passed, so a rejected
            // save leaves the entity untouched.
            bindingGroups.CommitEdit();

            _studentService.SaveChanges();

            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Works here because the left button is pressed during this event.
            DragMove();
        }
    }
}
