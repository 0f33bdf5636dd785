/*
 * A modal dialog that collects a new user's data, checks it field by field in a fixed order, and
 * saves it through the instructor service. The caller must set DataContext to an Instructor before
 * Save is pressed; LoginForm does this. Bound fields are committed into that Instructor, and the
 * password and user type are copied in by hand. The dialog then adds and saves the Instructor and
 * returns true. Close returns false without saving.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.Common;
using Dorleria.Toolkit.WPF.Localization;

namespace Dorleria.NetExam.Forms;

/// <summary>
/// Логика взаимодействия для EditUserForm.xaml
/// </summary>
public partial class EditUserForm : Window
{
    /// <summary>
    /// Serves the user type list, the duplicate-nick and admin-name checks, and the add-and-save at
    /// the end.
    /// </summary>
    private readonly IInstructorService _instructorService;

    /// <summary>
    /// Owner is set from the caller so this dialog belongs to that window. Each label takes the
    /// localized text for its key, with the given literal as the default.
    /// </summary>
    public EditUserForm(Window owner, IInstructorService instructorService)
    {
        Owner = owner;
        _instructorService = instructorService;
        InitializeComponent();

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
    /// Asks the service again on every read.
    /// </summary>
    public IEnumerable<string> UserTypes
    {
        get { return _instructorService.GetUserTypes(); }
    }

    /// <summary>
    /// Each check that fails focuses the offending control, shows its message and returns, so the
    /// dialog stays open. Nothing is written until every check passes.
    /// </summary>
    private void BtnCreate_Click(object sender, RoutedEventArgs e)
    {
        if (cbUserType.SelectedIndex == -1)
        {
            cbUserType.Focus();
            MsgWindow.Show(this, MessageText.UserInputUserType);
            return;
        }

        // The nick is trimmed, so a name made only of spaces counts as empty.
        if (string.IsNullOrEmpty(tbNick.Text.Trim()))
        {
            tbNick.Focus();
            MsgWindow.Show(this, MessageText.UserInputNick);
            return;
        }
        // Only users of the selected type are searched, and the match is exact after trimming.
        // "ivan " is rejected if "ivan" already exists there. The selected index is cast straight
        // to UserTypesEnum, so list position and enum value must line up.
        if (_instructorService.GetInstructorsList((UserTypesEnum)cbUserType.SelectedIndex).Any(i => i.Nick == tbNick.Text.Trim()))

        {
            tbNick.Focus();
            MsgWindow.Show(this, MessageText.UserAlredyExist);
            return;
        }
        // A nick that the service reports as an admin is refused as well.
        if (_instructorService.IsAdmin(tbNick.Text.Trim()))
        {
            tbNick.Focus();
            MsgWindow.Show(this, MessageText.UserNoNameAdmin);
            return;
        }
        // Passwords are not trimmed, so they are compared exactly as typed.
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
        // On a mismatch, focus goes to the first password box.
        if (tbPassword.Password != tbPasswordVerifed.Password)
        {
            tbPassword.Focus();
            MsgWindow.Show(this, MessageText.UserInputPasswordVerifedError);
            return;
        }
        // The three name fields are all required, and whitespace alone is rejected.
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
        // Job title and job status are required only for the type at index 1, and whitespace
        // counts as empty. Place of work is never checked.
        if (cbUserType.SelectedIndex == 1 && string.IsNullOrWhiteSpace(tbJobTitle.Text))
        {
            tbJobTitle.Focus();
            MsgWindow.Show(this, MessageText.UserInputJobTitle);
            return;
        }
        if (cbUserType.SelectedIndex == 1 && string.IsNullOrWhiteSpace(tbJobStatus.Text))
        {
            tbJobStatus.Focus();
            MsgWindow.Show(this, MessageText.UserInputJobStatus);
            return;
        }
        // Pushes pending edits from the bound fields into the DataContext before it is read.
        // Without this step, the last typed values could be missing.
        bindingGroups.CommitEdit();
        // The `as` gives null when DataContext is not an Instructor, and the next line would then
        // throw.
        Instructor? instructor = this.DataContext as Instructor;
        // PasswordBox.Password is not a bindable dependency property, so the password and the
        // chosen type are copied in here.
        instructor.Password = tbPassword.Password;
        instructor.UserType = cbUserType.SelectedIndex;
        _instructorService.AddInstructor(instructor);
        _instructorService.SaveChanges();
        // Setting DialogResult closes the dialog and makes ShowDialog return true to the caller.
        DialogResult = true;
    }
    /// <summary>
    /// Lets the user drag the window by this grid.
    /// </summary>
    private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        DragMove();
    }

    /// <summary>
    /// Closes the dialog with false, and nothing is saved.
    /// </summary>
    private void btn_close_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
