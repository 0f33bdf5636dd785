/*
 * Checks the login, user-editing and admin-page flows against the shared fixture's real services
 * and database. Each test drives the view models the windows use, then reads the stored rows
 * through OnFile to prove that changes reached the file. All tests share one database and locator,
 * so each one adds its users under its own nick.
 */
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.ViewModels;
using Xunit;
using AuthState = Dorleria.NetExam.ViewModels.LoginFormViewModel.AuthState;

namespace NetExam.Services.Tests;

/// <summary>Log in, add and edit users, school data.</summary>
[Collection(nameof(ServicesFixture)), Trait("Category", "NativeSqlite")]
public class UserTests(ServicesFixture app)
{
    /// <summary>
    /// Passed as the password-change step; it throws if called, so a test using it also proves that
    /// no new password was asked for.
    /// </summary>
    private static bool NoPasswordChange(Instructor _) => throw new InvalidOperationException("no password change expected");

    [Fact]
    public void AdminLogsInWithAdminAdminThroughTheLoginService()
    {
        // BeforeShell: ILoginService.ShowDialog; the window picks admin, types the password and calls Authentificate
        AuthState? state = null;
        // Plays the login window: picks the admin by nick, types the password and reports success
        // only for AuthState.Ok, which ShowDialog then returns; Dialog stays set for later tests
        // in the collection.
        app.Dialog = vm =>
        {
            var login = (LoginFormViewModel)vm;
            login.SelectedUser = login.Users.First(u => u.Nick == InstructorService.ADMIN_LOGIN);
            login.Password = "admin";
            state = login.Authentificate(NoPasswordChange);
            return state == AuthState.Ok;
        };

        Assert.True(app.Resolve<ILoginService>().ShowDialog());
        Assert.Equal(AuthState.Ok, state);
        // The login made the admin the current user, and the file holds exactly one admin row.
        Assert.Equal(UserTypesEnum.Admin, app.Resolve<IInstructorService>().GetCurrentUserType());
        Assert.Equal(1, app.OnFile(c => c.Instructors.Count(i => i.UserType == (int)UserTypesEnum.Admin)));

        // the admin page: after a backup the admin's own password change (UserNewPassword) is saved; after a restore
        // the admin has the backed-up password again, and what is changed then is saved
        var instructors = app.Resolve<IInstructorService>();
        // Trace: the backup is taken while the password is "admin"; "new-admin" is then saved and
        // read from the file; the restore puts "admin" back into this same tracked entity; a later
        // JobTitle change is saved next to the restored password, so the service still writes to
        // the file after a restore.
        var admin = instructors.GetCurrentUser();
        app.BackUpOrRestore(restore: false);
        admin.Password = "new-admin";
        instructors.SaveChanges();
        Assert.Equal("new-admin", app.OnFile(c => c.Instructors.Single(i => i.Id == admin.Id).Password));
        app.BackUpOrRestore(restore: true);
        Assert.Equal("admin", admin.Password);
        admin.JobTitle = "Директор";
        instructors.SaveChanges();
        var stored = app.OnFile(c => c.Instructors.Single(i => i.Id == admin.Id));
        Assert.Equal(("admin", "Директор"), (stored.Password, stored.JobTitle));
    }

    [Fact]
    public void LoginRefusesEmptyFieldsAndWrongPassword()
    {
        var user = app.AddUser("teacher-login", UserTypesEnum.Instructor, "right");
        var login = app.Create<LoginFormViewModel>();
        // The checks run in this order: no user chosen gives LoginIsEmpty, a user with no typed
        // password PasswordIsEmpty, a wrong password UserNotFound, and only the right one Ok.
        Assert.Equal(AuthState.LoginIsEmpty, login.Authentificate(NoPasswordChange));

        login.SelectedUser = login.Users.Single(u => u.Id == user.Id);
        Assert.Equal(AuthState.PasswordIsEmpty, login.Authentificate(NoPasswordChange));
        login.Password = "wrong";
        Assert.Equal(AuthState.UserNotFound, login.Authentificate(NoPasswordChange));
        login.Password = "right";
        Assert.Equal(AuthState.Ok, login.Authentificate(NoPasswordChange));
    }

    [Fact]
    public void UserWithoutPasswordSetsOneAtFirstLogin()
    {
        // the admin's "reset password" (UserContainer) leaves the user without a password
        var user = app.AddUser("teacher-reset", UserTypesEnum.Inspector);
        user.Password = null;
        app.Resolve<IInstructorService>().SaveChanges();
        var login = app.Create<LoginFormViewModel>();
        login.SelectedUser = login.Users.Single(u => u.Id == user.Id);

        // No password is typed, yet the result is not PasswordIsEmpty: a user without a stored
        // password goes to the change step, and a step that returns false gives
        // ChangePasswordFailed.
        Assert.Equal(AuthState.ChangePasswordFailed, login.Authentificate(_ => false));
        // A step that sets the password, saves and returns true ends in Ok, and the new password
        // is on the file.
        Assert.Equal(AuthState.Ok, login.Authentificate(u =>
        {
            u.Password = "new-secret";   // UserNewPassword sets it and saves
            app.Resolve<IInstructorService>().SaveChanges();
            return true;
        }));
        Assert.Equal("new-secret", app.OnFile(c => c.Instructors.Single(i => i.Id == user.Id).Password));
    }

    [Fact]
    public void UserIsAddedFromTheLoginWindowThenEditedAndDeleted()
    {
        // LoginForm.CreateUserExecute: a new instructor for the edit window, then OnNewUserAdded
        var instructors = app.Resolve<IInstructorService>();
        var user = instructors.CreateInstructor();
        user.Id = Guid.NewGuid();
        var edit = app.Create<EditUserViewModel>(user);
        // The nick is typed with spaces around it; the later checks find it as "teacher-new", so
        // creation trims it.
        edit.Nick = " teacher-new "; edit.FirstName = "Сидоров"; edit.LastName = "Олег"; edit.MidName = "Ильич";
        edit.Password = edit.VerifiedPassword = "pw";
        edit.CreateUserCommand.Execute(null);
        Assert.True(edit.DialogResult);

        var login = app.Create<LoginFormViewModel>();
        // OnNewUserAdded selects the new user and fills in its password, so Authentificate
        // succeeds without anything typed.
        login.OnNewUserAdded(user);
        Assert.Equal(("teacher-new", "pw"), (login.SelectedUser.Nick, login.Password));
        Assert.Equal(AuthState.Ok, login.Authentificate(NoPasswordChange));

        // the admin page's user list: edit (UserContainer.BtnSave_Click), then delete (BtnDel_Click)
        var listed = instructors.GetInstructorsList().Single(i => i.Nick == "teacher-new");
        listed.JobTitle = "Преподаватель ПДД";
        instructors.AddInstructor(listed);
        instructors.SaveChanges();
        Assert.Equal("Преподаватель ПДД", app.OnFile(c => c.Instructors.Single(i => i.Id == user.Id).JobTitle));
        instructors.RemoveInstructor(listed);
        instructors.SaveChanges();
        Assert.False(app.OnFile(c => c.Instructors.Any(i => i.Id == user.Id)));
    }

    [Fact]
    public void NewUserIsRefusedForATakenNameTheAdminNameOrUnequalPasswords()
    {
        app.AddUser("teacher-taken", UserTypesEnum.Instructor);
        // Fills a fresh edit window, runs Create, asserts it closed without success and returns
        // the last message shown.
        string Refusal(string nick, string verified)
        {
            var user = app.Resolve<IInstructorService>().CreateInstructor();
            user.Id = Guid.NewGuid();
            var edit = app.Create<EditUserViewModel>(user);
            edit.Nick = nick; edit.FirstName = "А"; edit.LastName = "Б"; edit.MidName = "В";
            edit.Password = "pw"; edit.VerifiedPassword = verified;
            edit.CreateUserCommand.Execute(null);
            Assert.False(edit.DialogResult);
            return app.LastMessage();
        }

        // A taken nick, the admin nick and unequal passwords each get their own message, and the
        // refused user is never stored.
        Assert.Equal(MessageText.UserAlredyExist, Refusal("teacher-taken", "pw"));
        Assert.Equal(MessageText.UserNoNameAdmin, Refusal("admin", "pw"));
        Assert.Equal(MessageText.UserInputVerifedPasswordError, Refusal("teacher-other", "wp"));
        Assert.False(app.OnFile(c => c.Instructors.Any(i => i.Nick == "teacher-other")));
    }

    [Fact]
    public void SchoolDataAndLicenceAreSaved()
    {
        // AdminPage: the school's fields are written on leaving them and saved
        var schools = app.Resolve<ISchoolService>();
        // Single on the file shows the database holds exactly one school row, the one GetSchool
        // returned and the save updated.
        var school = schools.GetSchool();
        school.Name = "Автошкола №1"; school.Inn = "7701234567"; school.Lic = "77Л01 0001234";
        school.LicDtBegin = new DateTime(2024, 1, 10); school.LicDtEnd = new DateTime(2029, 1, 10);
        schools.SaveChanges();

        var stored = app.OnFile(c => c.Schools.Single());
        Assert.Equal(("Автошкола №1", "7701234567", "77Л01 0001234"), (stored.Name, stored.Inn, stored.Lic));
        Assert.Equal((new DateTime(2024, 1, 10), new DateTime(2029, 1, 10)), (stored.LicDtBegin, stored.LicDtEnd));
    }
}
