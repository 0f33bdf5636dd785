/*
 * Drives a newly logged-in instructor's group list view model to create, validate, edit and delete
 * groups and their students, checking the database through app.OnFile after each command. The list
 * holds one reusable view model for adding a group and one for adding a student; helpers fill
 * their fields and execute their save commands. A group is selected before students are added, and
 * the student rows then appear in that group. Refusals are read back as the last message shown,
 * and confirmations are answered by setting app.Answer.
 */
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.ViewModels;
using Xunit;

namespace NetExam.Services.Tests;

/// <summary>An instructor's groups and students through the instructor page's view models.</summary>
[Collection(nameof(ServicesFixture)), Trait("Category", "NativeSqlite")]
public class GroupStudentTests(ServicesFixture app)
{
    /// <summary>The instructor page's group list (InstructorPageViewModel creates it so) for a newly logged-in instructor.</summary>
    private GroupListViewModel LogInAndOpenGroups(string nick)
    {
        app.LogIn(app.AddUser(nick, UserTypesEnum.Instructor));
        // Logging in comes first because the list is created for the current user.
        return app.Create<GroupListViewModel>();
    }

    private static void AddGroup(GroupListViewModel groups, string name, DateTime? from, DateTime? to)
    {
        // The list keeps one adding view model, so each call overwrites the fields left by the
        // previous one.
        var adding = groups.AddingGroupViewModel;
        adding.Name = name; adding.FromDate = from; adding.ToDate = to;
        adding.SaveGroupCommand.Execute();
    }

    /// <summary>
    /// Setting SelectedGroup also returns it; the student helpers and StudentViewModelList work on
    /// the selected group.
    /// </summary>
    private GroupViewModel Select(GroupListViewModel groups, string name) =>
        groups.SelectedGroup = groups.GroupViewModelList.Single(g => g.Name == name);

    private static StudentViewModel AddStudent(GroupListViewModel groups, string lastName, DateTime birthday)
    {
        var adding = groups.AddingStudentViewModel;
        adding.LastName = lastName; adding.FirstName = "Иван"; adding.MidName = "Иванович"; adding.Birthday = birthday;
        adding.DocSerial = "4510"; adding.DocNumber = "123456";
        adding.SaveStudentCommand.Execute();
        // Returns the adding view model, not the row that appears in StudentViewModelList.
        return adding;
    }

    [Fact]
    public void GroupIsCreatedEditedAndDeleted()
    {
        var groups = LogInAndOpenGroups("teacher-groups");
        AddGroup(groups, "Группа А-1", new DateTime(2024, 2, 1), new DateTime(2024, 5, 1));
        var created = Select(groups, "Группа А-1");
        Assert.Equal(new DateTime(2024, 5, 1), app.OnFile(c => c.Groups.Single(g => g.Id == created.Id).ToDate));

        // after a backup (admin page) the groups loaded before are edited and added to
        app.BackUpOrRestore(restore: false);
        created.Name = "Группа А-2";
        created.SaveGroupCommand.Execute();
        Assert.Equal("Группа А-2", app.OnFile(c => c.Groups.Single(g => g.Id == created.Id).Name));
        AddGroup(groups, "Группа А-3", new DateTime(2024, 2, 1), new DateTime(2024, 5, 1));
        Assert.Equal(new[] { "Группа А-2", "Группа А-3" }, groups.GroupViewModelList.Select(g => g.Name));

        // Answers yes to the delete confirmation that follows.
        app.Answer = true;
        groups.GroupViewModelList.First().DeleteGroupCommand.Execute();
        Assert.Equal(MessageText.GroupDeleteQuestion, app.LastMessage());
        // A deleted group is archived rather than removed, and only the visible list drops it.
        Assert.True(app.OnFile(c => c.Groups.Single(g => g.Id == created.Id).IsArchive));
        Assert.Equal(new[] { "Группа А-3" }, groups.GroupViewModelList.Select(g => g.Name));
    }

    [Fact]
    public void GroupIsRefusedWithoutNameWithWrongDatesOrATakenName()
    {
        var groups = LogInAndOpenGroups("teacher-group-rules");
        AddGroup(groups, "Группа Б", new DateTime(2024, 2, 1), new DateTime(2024, 5, 1));
        // Returns the message shown for a refused save; the refused group must not appear in the
        // list.
        string Refusal(string name, DateTime? from, DateTime? to)
        {
            AddGroup(groups, name, from, to);
            return app.LastMessage();
        }

        // A name of only spaces counts as missing.
        Assert.Equal(MessageText.GroupInputName, Refusal(" ", new DateTime(2024, 2, 1), new DateTime(2024, 5, 1)));
        Assert.Equal(MessageText.GroupInputDatesError, Refusal("Группа В", new DateTime(2024, 5, 1), new DateTime(2024, 2, 1)));
        // A missing start date is refused with the same message as a start after the end.
        Assert.Equal(MessageText.GroupInputDatesError, Refusal("Группа В", null, new DateTime(2024, 2, 1)));
        // The name differs from «Группа Б» only in case and a trailing space, and is still refused
        // as already taken.
        Assert.Equal(MessageText.GroupAlreadyExist, Refusal("группа б ", new DateTime(2024, 2, 1), new DateTime(2024, 5, 1)));
        Assert.Equal(new[] { "Группа Б" }, groups.GroupViewModelList.Select(g => g.Name));
    }

    [Fact]
    public void StudentIsAddedAndDeleted()
    {
        var groups = LogInAndOpenGroups("teacher-students");
        AddGroup(groups, "Группа С", new DateTime(2024, 2, 1), new DateTime(2024, 5, 1));
        var group = Select(groups, "Группа С");
        AddStudent(groups, "Кузнецов", DateTime.Today.AddYears(-20));

        var student = groups.StudentViewModelList.Single();
        Assert.Equal("Кузнецов Иван Иванович", student.Student.Name);
        var stored = app.OnFile(c => c.Students.Single(s => s.GroupId == group.Id));
        // The first student of the group is stored with Code 1 and the entered document series.
        Assert.Equal(("Кузнецов", 1, "4510"), (stored.LastName, stored.Code, stored.DocSerial));

        // an edited student keeps its number
        student.FirstName = "Пётр";
        student.SaveStudentCommand.Execute();
        var edited = app.OnFile(c => c.Students.Single(s => s.Id == stored.Id));
        Assert.Equal(("Пётр", 1), (edited.FirstName, edited.Code));

        // a student with answers of an exam of an earlier session: the answers go to the archive with the student
        app.OnFile(c =>
        {
            var exam = new Exam { Id = Guid.NewGuid(), InstructorId = app.Resolve<IInstructorService>().GetCurrentUser().Id, Dt = DateTime.Now, ErrorCount = 2, TimeLimitInMinutes = 20 };
            c.Exams.Add(exam);
            c.ExamStudents.Add(new ExamStudent { Id = Guid.NewGuid(), ExamId = exam.Id, StudentId = stored.Id, QuestionId = Guid.NewGuid(), TestingNum = 1, AnswerNumber = "1", IsCorrect = true });
            return c.SaveChanges();
        });

        app.Answer = true;
        student.DeleteStudentCommand.Execute();
        Assert.Equal(MessageText.StudentDeleteQuestion, app.LastMessage());
        Assert.Empty(groups.StudentViewModelList);
        Assert.False(app.OnFile(c => c.Students.Any(s => s.Id == stored.Id)));
        // Deleting the student moves its answer row from ExamStudents to ExamStudentsArchive: 0
        // left, 1 archived.
        Assert.Equal((0, 1), app.OnFile(c => (c.ExamStudents.Count(e => e.StudentId == stored.Id), c.ExamStudentsArchive.Count(e => e.StudentId == stored.Id))));
    }

    [Fact]
    public void StudentIsRefusedUnderSixteenAsADuplicateOrWhileInATest()
    {
        var groups = LogInAndOpenGroups("teacher-student-rules");
        AddGroup(groups, "Группа Д", new DateTime(2024, 2, 1), new DateTime(2024, 5, 1));
        var group = Select(groups, "Группа Д");
        // One day short of sixteen years is refused; the next student, exactly sixteen today, is
        // accepted.
        AddStudent(groups, "Юный", DateTime.Today.AddYears(-16).AddDays(1));
        Assert.Equal(MessageText.StudentMustBeOverMinimumAge, app.LastMessage());
        AddStudent(groups, "Орлов", DateTime.Today.AddYears(-16));
        // The same name and birthday again is refused as an existing student.
        AddStudent(groups, "Орлов", DateTime.Today.AddYears(-16));
        Assert.Equal(MessageText.StudentExist, app.LastMessage());
        Assert.Equal(new[] { "Орлов" }, app.OnFile(c => c.Students.Where(s => s.GroupId == group.Id).Select(s => s.LastName).ToList()));

        // a student (and so the group) at a client PC of the running session is not deleted
        var tests = app.Resolve<TestControlModel>();
        var student = groups.StudentViewModelList.Single();
        // Giving the test model of client "1" this student marks the student as taking a running
        // test.
        tests.CreateTestModel("1").StudentModel = student.Student;
        try
        {
            student.DeleteStudentCommand.Execute();
            Assert.Equal(MessageText.StudentNoDelete, app.LastMessage());
            group.DeleteGroupCommand.Execute();
            Assert.Equal(MessageText.GroupNoDelete, app.LastMessage());
            // Neither delete went through: the student is still in the group and not archived.
            Assert.Equal(1, app.OnFile(c => c.Students.Count(s => s.GroupId == group.Id && !s.IsArchive)));
        }
        finally
        {
            // Clears the test models in finally, so a failed assertion does not leave the student
            // in a running test for later tests of the shared fixture.
            tests.ClearTests();
        }
    }
}
