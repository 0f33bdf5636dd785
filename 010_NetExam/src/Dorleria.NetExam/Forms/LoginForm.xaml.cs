/*
 * The login window shows a view model that Catel's TypeFactory creates in the constructor. Setting
 * the ViewModel dependency property moves the command handlers from the old model to the new one
 * and resets DataContext. The login command's result becomes a message or a true dialog result.
 * The create-user command opens EditUserForm on a fresh Instructor. The static Authentificate
 * builds and shows the form modally and reports whether the login succeeded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Catel.IoC;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.ViewModels;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.WPF;
using Dorleria.Toolkit.WPF.MVVM;
using NLog;

namespace Dorleria.NetExam.Forms;

/// <summary>
/// Логика взаимодействия для LoginForm.xaml
/// </summary>
public partial class LoginForm : Window, IViewModelContainer<LoginFormViewModel>
{
    readonly IInstructorService _instructorService;
    /// <summary>
    /// The change callback runs on every assignment, which keeps the subscriptions and DataContext
    /// in step with the current model.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        "ViewModel", typeof(LoginFormViewModel), typeof(LoginForm),
        new UIPropertyMetadata(null, OnViewModelChanged));

    private static readonly ILogger s_logger = LogManager.GetCurrentClassLogger();

    public LoginForm(IInstructorService instructorService)
    {
        _instructorService = instructorService;
        InitializeComponent();
        s_logger.Trace("LoginFormViewModel create instance");
        // This assignment fires OnViewModelChanged, which sets DataContext and subscribes the two
        // command handlers.
        ViewModel = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<LoginFormViewModel>();

        // The setter is private because the property is registered read-only through a key.
        MinimizeCommand = new LambdaCommand(() => { this.WindowState = WindowState.Minimized; });
    }

    public LoginFormViewModel ViewModel
    {
        get => (LoginFormViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    /// <summary>
    /// Passes the change to the instance method when the object is a LoginForm.
    /// </summary>
    private static void OnViewModelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs  e)
    {
        obj.IfIsOfType<LoginForm>(t =>
            t.OnViewModelChanged(e.OldValue as LoginFormViewModel, e.NewValue as LoginFormViewModel));
    }

    /// <summary>
    /// Unhooks the old model before hooking the new one, so a replaced model no longer drives this
    /// window.
    /// </summary>
    private void OnViewModelChanged(LoginFormViewModel? oldValue, LoginFormViewModel? newValue)
    {
        oldValue.Do(t =>
        {
            t.TryEnterCommand.Execute -= TryEnterExecuted;
            t.CreateUserCommand.Execute -= CreateUserExecute;
        });

        // Inside the callback, ViewModel already holds newValue.
        DataContext = ViewModel;

        newValue.Do(t =>
        {
            t.TryEnterCommand.Execute += TryEnterExecuted;
            t.CreateUserCommand.Execute += CreateUserExecute;
        });
    }

    /// <summary>
    /// The view model decides when to call the given callback. That callback opens the password
    /// change dialog owned by this window. Empty input or an unknown user shows a message and keeps
    /// the window open. Ok closes it with true, and ChangePasswordFailed leaves it open silently.
    /// </summary>
    private void TryEnterExecuted(object sender, ExecutedEventHandler e)
    {
        switch (ViewModel.Authentificate
               ((x => UserNewPassword.ChangePassword
                    (
                      this,
                      x,
                      false,
                      MessageText.UserChangePasswordInfo
                    ))))
        {
            case LoginFormViewModel.AuthState.LoginIsEmpty:
                MsgWindow.Show(this, MessageText.UserInputNick);
                return;
            case LoginFormViewModel.AuthState.PasswordIsEmpty:
                MsgWindow.Show(this, MessageText.UserInputPassword);
                return;
            case LoginFormViewModel.AuthState.UserNotFound:
                MsgWindow.Show(this, MessageText.UserNoExist);
                return;
            case LoginFormViewModel.AuthState.Ok:
                DialogResult = true;
                break;
            case LoginFormViewModel.AuthState.ChangePasswordFailed:
                break;
        }
    }

    public static readonly DependencyPropertyKey MinimizeCommandProperty = DependencyProperty.RegisterReadOnly
        (name: "MinimizeCommand", propertyType: typeof(ICommand), ownerType: typeof(LoginForm),
         typeMetadata: new UIPropertyMetadata(null));

    public ICommand MinimizeCommand
    {
        get => (ICommand)GetValue(MinimizeCommandProperty.DependencyProperty);
        private set => SetValue(MinimizeCommandProperty, value);
    }

    /// <summary>
    /// Building through TypeFactory fills in IInstructorService. Returns true only when the dialog
    /// result is true; if no instance comes back, it logs and returns false.
    /// </summary>
    public static bool Authentificate()
    {
        s_logger.Trace("Authentificate");
        LoginForm? wnd = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<LoginForm>();
        if (wnd != null)
        {
            return wnd.ShowDialog() == true;
        }

        s_logger.Error("LoginForm is not initialize");
        return false;
    }

    /// <summary>
    /// The new Instructor gets a fresh Guid and Savepasw 0, and becomes the dialog's DataContext so
    /// EditUserForm can fill and save it. The view model is told about the user only when the
    /// dialog returned true.
    /// </summary>
    private void CreateUserExecute(object sender, ExecutedEventHandler e)
    {
        EditUserForm editUser = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<EditUserForm>(this);
        Instructor newInstructor = _instructorService.CreateInstructor();
        newInstructor.Id = Guid.NewGuid();
        newInstructor.Savepasw = 0;
        editUser.DataContext = newInstructor;
        if (editUser.ShowDialog() == true)
        {
            ViewModel.OnNewUserAdded(newInstructor);
        }
    }

    private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        DragMove();
    }

    /// <summary>
    /// Choosing another user clears the password typed for the previous one.
    /// </summary>
    private void cbUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ViewModel.Do(t =>
        {
            t.Password = "";
        });
    }

    /// <summary>
    /// Runs on every activation, including when focus comes back from a child dialog.
    /// </summary>
    private void Window_Activated(object sender, EventArgs e)
    {
        _instructorService.InvalidateAdmin();
    }
}
