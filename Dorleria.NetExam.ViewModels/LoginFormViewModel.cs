/*
 * Login dialog state that lists admins first, then other instructors, and holds the chosen user
 * and the typed password. The window drives both commands: it calls Authentificate with a callback
 * that lets a user without a password set one, and calls OnNewUserAdded after a user is created.
 * Both the listing and the final check go through the instructor service.
 */
namespace Dorleria.NetExam.ViewModels
{
    using System;
    using System.Linq;

    using Catel.Collections;
    using Catel.Data;
    using Catel.MVVM;

    using Dorleria.NetExam.DB.Entities;
    using Dorleria.NetExam.Service;
    using Dorleria.Toolkit.WPF;

    public class LoginFormViewModel : ViewModelBase
    {
        /// <summary>
        /// The outcomes Authentificate reports to the window.
        /// </summary>
        public enum AuthState { LoginIsEmpty, PasswordIsEmpty, UserNotFound, Ok, ChangePasswordFailed }

        private readonly IInstructorService _instructorService;

        public LoginFormViewModel(IInstructorService instructorService)
        {
            _instructorService = instructorService;
            // admin/admin is there before the first login
            _instructorService.InvalidateAdmin();
            // Runs after InvalidateAdmin, so the list reflects that call.
            UpdateUsers();
        }

        public override string Title => "LoginForm view model.";

        /// <summary>
        /// The default factory gives each instance its own empty collection, which UpdateUsers
        /// fills in place.
        /// </summary>
        public static readonly PropertyData UsersProperty = RegisterProperty(nameof(Users), typeof(FastObservableCollection<Instructor>), () => new FastObservableCollection<Instructor>());

        public FastObservableCollection<Instructor> Users
        {
            get { return GetValue<FastObservableCollection<Instructor>>(UsersProperty); }
            set { SetValue(UsersProperty, value); }
        }

        public static readonly PropertyData SelectedUserProperty = RegisterProperty(nameof(SelectedUser), typeof(Instructor));

        public Instructor SelectedUser
        {
            get { return GetValue<Instructor>(SelectedUserProperty); }
            set { SetValue(SelectedUserProperty, value); }
        }

        public static readonly PropertyData PasswordProperty = RegisterProperty(nameof(Password), typeof(string));

        public string Password
        {
            get { return GetValue<string>(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        /// <summary>The window handles its Execute event (Authentificate, then a message or the dialog result).</summary>
        public LambdaCommand TryEnterCommand { get; } = new LambdaCommand();

        /// <summary>The window handles its Execute event (EditUserForm, then OnNewUserAdded).</summary>
        public LambdaCommand CreateUserCommand { get; } = new LambdaCommand();

        /// <summary>Logs the chosen user in. A user without a password first sets one through changePassword.</summary>
        public AuthState Authentificate(Func<Instructor, bool> changePassword)
        {
            var user = SelectedUser;
            // A null SelectedUser or an empty Nick both give LoginIsEmpty.
            if (string.IsNullOrEmpty(user?.Nick))
                return AuthState.LoginIsEmpty;

            // A user with no stored password skips the typed-password check.
            if (string.IsNullOrEmpty(user.Password))
            {
                // The callback decides success, and a false result stops the login before the
                // service is asked.
                if (!changePassword(user))
                    return AuthState.ChangePasswordFailed;
                // The callback is expected to have set user.Password; copying it lets the final
                // check use the new password.
                Password = user.Password;
            }
            else if (string.IsNullOrWhiteSpace(Password))
                return AuthState.PasswordIsEmpty;

            // The stored UserType number is cast to UserTypesEnum, and the service's answer alone
            // decides between Ok and UserNotFound.
            return _instructorService.InvalidateUser(user.Nick, Password, (UserTypesEnum)user.UserType) ? AuthState.Ok : AuthState.UserNotFound;
        }

        /// <summary>Lists the user just created and selects it with its password.</summary>
        public void OnNewUserAdded(Instructor user)
        {
            UpdateUsers();
            // Matches by Id in the refreshed list; if the new user is not listed, the selection
            // becomes null.
            SelectedUser = Users.FirstOrDefault(u => u.Id == user.Id);
            Password = user.Password;
        }

        /// <summary>
        /// ReplaceRange swaps the whole contents of the existing collection, putting the admin list
        /// first and the default list after it.
        /// </summary>
        private void UpdateUsers() =>
            Users.ReplaceRange(_instructorService.GetInstructorsList(UserTypesEnum.Admin).Concat(_instructorService.GetInstructorsList()));
    }
}
