/*
 * Points the settings at a central server on a loopback port, then checks that the connection form
 * tests, saves and reloads the address, and that the download run as the main window runs it fills
 * the user database. StartServer writes the server's URL into ServiceSettings.Current before the
 * server is built, so the form, the connection check and DownloadDataFromCentralServer all read
 * that shared setting. The download removes local instructors missing from the server's list, so
 * the assertions on the instructor table see only the server's instructors. The second download in
 * each run checks what happens to instructors and users the server no longer lists.
 */
using System.Net;
using System.Net.Sockets;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.Settings;
using Dorleria.NetExam.ViewModels;
using NetExamCommonUI.Enums;
using NetExamCommonUI.Services;
using Newtonsoft.Json;
using ReportsWebServer;
using ReportsWebServer.SharedDTO;
using Xunit;

namespace NetExam.Services.Tests;

/// <summary>The central server's address set and checked, its users downloaded (net mode).</summary>
[Collection(nameof(ServicesFixture)), Trait("Category", "NativeSqlite")]
public class CentralServerTests(ServicesFixture app)
{
    /// <summary>
    /// Binding to port 0 lets the OS pick a free loopback port; the listener is stopped at once, so
    /// only the number is kept and the port is free again for the caller.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static CentralServer StartServer(int port)
    {
        // The address goes into the shared settings before the server is built, and every later
        // check in these tests reads it from there.
        ServiceSettings.Current.NetServerAddress = $"http://127.0.0.1:{port}";
        return new CentralServer(ServiceSettings.Current.NetServerAddress);
    }

    [Fact]
    public void ServerConnectionFormChecksAndSavesTheAddress()
    {
        var port = FreePort();
        using var server = StartServer(port);
        server.Instructors.Add(new InstructorData { Id = Guid.NewGuid(), Login = "central" });
        // Cleared after StartServer set it, so the form opens with no saved address and the test
        // must type one.
        ServiceSettings.Current.NetServerAddress = "";

        // the 008 shell's view model (TypeFactory, as its bootstrapper makes it); the form types name and port, then checks
        var form = app.Create<ServerConnectionViewModel>();
        form.ServerName = "127.0.0.1";
        // A second freed port on which nothing was started, so this first check must fail.
        form.Port = FreePort();
        form.CheckConnectionCommand.Execute();
        Assert.Equal(EStatusConnection.FAILED, form.ConnectionResult.Status);
        form.Port = port;
        form.CheckConnectionCommand.Execute();
        Assert.Equal(EStatusConnection.OK, form.ConnectionResult.Status);
        // The server still answers, but with an empty instructor list the check is reported
        // FAILED.
        server.Instructors.Clear();
        form.CheckConnectionCommand.Execute();
        Assert.Equal(EStatusConnection.FAILED, form.ConnectionResult.Status);

        bool? closedWith = null;
        // Records the result the form closes with; the handler returns a completed task because
        // the event is awaited.
        form.ClosedAsync += (_, e) => { closedWith = e.Result; return Task.FromResult(0); };
        form.SaveCommand.Execute();
        Assert.True(closedWith);
        Assert.Equal($"http://127.0.0.1:{port}", ServiceSettings.Current.NetServerAddress);
        // Saving also writes the address to NetExamSettings.stts in the settings directory, not
        // only into the in-memory settings.
        Assert.Contains($"http://127.0.0.1:{port}", File.ReadAllText(Path.Combine(ServiceSettings.Current.FullSettingsDir, "NetExamSettings.stts")));

        // MainWindow.CheckConnection at the next start: the saved address, through the registered service
        server.Instructors.Add(new InstructorData { Id = Guid.NewGuid(), Login = "central" });
        // Host and port are parsed back out of the saved URL, the same pair the main window passes
        // to the connection service at start.
        var uri = new Uri(ServiceSettings.Current.NetServerAddress);
        Assert.Equal(EStatusConnection.OK, app.Resolve<IConnectionCheckService>().TryConnect(uri.Host, uri.Port).Status);
        var reopened = app.Create<ServerConnectionViewModel>();
        Assert.Equal(("127.0.0.1", port), (reopened.ServerName, reopened.Port));

        // a name saved empty leaves an address without a host: the form still opens to set it
        reopened.ServerName = "";
        reopened.SaveCommand.Execute();
        // Saving an empty name keeps an address with no host, which a new form reads back as a
        // null ServerName.
        Assert.Null(app.Create<ServerConnectionViewModel>().ServerName);
    }

    [Fact]
    public void NetModeDownloadsInstructorsAndUsersIntoTheUserDatabase()
    {
        using var server = StartServer(FreePort());
        // A local instructor whose Id the server also lists, so the download updates this row
        // instead of adding one.
        var known = app.AddUser("central-known", UserTypesEnum.Instructor);
        var fresh = new InstructorData { Id = Guid.NewGuid(), Login = "central-new", LastName = "Сидоров", FirstName = "Сидор" };
        server.Instructors.AddRange([new InstructorData { Id = known.Id, Login = "central-renamed", LastName = "Known" }, fresh]);
        var category = app.Resolve<IStudentCategoryService>().GetStudentCategories().Single(c => c.Value == "C");
        // A UTC birthday, so the stored value can be compared with its ToLocalTime conversion.
        var birthday = new DateTime(1990, 5, 1, 10, 0, 0, DateTimeKind.Utc);
        var kept = new DriverData { Id = Guid.NewGuid(), LastName = "Остаётся", FirstName = "Иван", MidName = "Иванович", TrainingCategory = category.Value, BirthDay = birthday };
        // No category has this value, so the download leaves CategoryType unchanged for this user.
        var dropped = new DriverData { Id = Guid.NewGuid(), LastName = "Уходит", FirstName = "Пётр", MidName = "Петрович", TrainingCategory = "нет такой" };
        server.Users.AddRange([kept, dropped]);

        DownloadDataFromCentralServer();
        var (instructors, links) = app.OnFile(c => (c.Instructors.ToList(), c.InstructorsToGroupsLinks.Where(l => l.GroupsId == Subdivision).ToList()));
        // Only the two server instructors remain: the download removed every other local
        // instructor, including ones added by earlier tests.
        Assert.Equal(["central-new", "central-renamed"], instructors.Select(i => i.Nick).OrderBy(n => n));
        // Both instructors get a link to the Subdivision group; the ordering puts the new one
        // first.
        Assert.Equal([fresh.Id, known.Id], links.Select(l => l.InstructorsId).OrderBy(i => i == fresh.Id ? 0 : 1));
        var students = app.OnFile(c => c.Students.Where(s => s.GroupId == Subdivision).ToDictionary(s => s.Id));
        Assert.Equal((category.Key, birthday.ToLocalTime(), false), (students[kept.Id].CategoryType, students[kept.Id].Birthday, students[kept.Id].IsArchive));
        Assert.Equal("Уходит", students[dropped.Id].LastName);

        // the next start: who left the central server is removed (instructors) or archived (users)
        server.Instructors.Remove(fresh);
        server.Users.Remove(dropped);
        DownloadDataFromCentralServer();
        Assert.Equal(["central-renamed"], app.OnFile(c => c.Instructors.Select(i => i.Nick).ToList()));
        Assert.Equal([false, true], app.OnFile(c => new[] { kept.Id, dropped.Id }.Select(id => c.Students.Single(s => s.Id == id).IsArchive).ToList()));
    }

    /// <summary>
    /// Fixed Id of the group that downloaded instructors and users are attached to; it must match
    /// on every run so the group is found again and not duplicated.
    /// </summary>
    private static readonly Guid Subdivision = Guid.Parse("{8893A5C3-24DF-4851-9C17-3142E9CAF962}");

    /// <summary>MainWindow.DownloadDataFromCentralServer (WPF code-behind): the same calls on the same services.</summary>
    private void DownloadDataFromCentralServer()
    {
        var db = app.Resolve<IUserDbService>();
        var rest = app.Resolve<IRestService>();
        var instructorService = app.Resolve<IInstructorService>();
        var subdivisionName = Language.Instance.Get("Subdivision", "Предприятие");
        // The group is found by Id or by its localized name, and created only when neither
        // matches.
        if (db.SelectGroups()?.FirstOrDefault(g => g.Id == Subdivision || g.Name == subdivisionName) == null)
        {
            var group = db.CreateGroup();
            group.Id = Subdivision; group.Created = DateTime.Now; group.FromDate = DateTime.Now; group.ToDate = DateTime.Parse("01.01.2200");
            group.IsArchive = false; group.Name = subdivisionName;
            db.AddGroup(group);
        }

        var answer = rest.SendGetRequest(ServiceSettings.Current.NetServerAddress + "/users/instructorlist");
        // A failed request stops the test here, before the body is deserialized.
        Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
        var instructorList = JsonConvert.DeserializeObject<IList<InstructorData>>(answer.Data);
        var ids = instructorList.Select(s => s.Id).ToList();
        // Runs before the update loop, so the snapshot taken next holds only instructors that are
        // still listed.
        db.SelectInstructors()?.Where(w => !ids.Contains(w.Id)).ToList().ForEach(i => db.RemoveInstructor(i.Id));
        var local = db.SelectInstructors().ToList();
        foreach (var i in instructorList)
        {
            var instructor = local.FirstOrDefault(l => l.Id == i.Id);
            if (instructor == null)
            {
                // New instructors are added first and filled in afterwards; the final SaveChanges
                // stores the field values, as the assertions on Nick show.
                instructor = instructorService.CreateInstructor();
                instructor.Id = i.Id;
                instructorService.AddInstructor(instructor);
            }
            instructor.FirstName = i.FirstName; instructor.MidName = i.MidName; instructor.LastName = i.LastName; instructor.Nick = i.Login;
        }
        // Re-reads the links for each listed instructor and adds a Subdivision link only where
        // none exists, so a second download adds no duplicates.
        foreach (var ins in instructorList.Where(ins => db.SelectInstructorsToGroupsLinks()?.FirstOrDefault(l => l.InstructorsId == ins.Id && l.GroupsId == Subdivision) == null))
        {
            var link = db.CreateInstructorsToGroupsLinks();
            link.Id = Guid.NewGuid(); link.GroupsId = Subdivision; link.InstructorsId = ins.Id;
            db.AddInstructorToGroupLink(link);
        }

        answer = rest.SendGetRequest(ServiceSettings.Current.NetServerAddress + "/users/userlist");
        Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
        var studentList = JsonConvert.DeserializeObject<IList<DriverData>>(answer.Data);
        var studentIds = studentList.Select(s => s.Id).ToList();
        // Active users missing from the server's list are collected first and then archived, not
        // deleted, so their rows stay in the database.
        var otherIds = db.SelectStudents().Where(w => !w.IsArchive && !studentIds.Contains(w.Id)).Select(s => s.Id).ToList();
        db.SelectStudents().Where(w => otherIds.Contains(w.Id)).ToList().ForEach(g => g.IsArchive = true);
        foreach (var s in studentList)
        {
            var student = db.SelectStudents()?.FirstOrDefault(l => l.Id == s.Id);
            if (student == null)
            {
                student = db.CreateStudent();
                student.Id = s.Id;
                db.AddStudent(student);
            }
            student.FirstName = s.FirstName; student.MidName = s.MidName; student.LastName = s.LastName;
            // A BirthDay in year 1 is the default DateTime the server sends when none is set, and
            // it is stored as no birthday.
            student.Birthday = s.BirthDay.Year > 1 ? s.BirthDay.ToLocalTime() : null;
            student.GroupId = Subdivision;
            var category = app.Resolve<IStudentCategoryService>().GetStudentCategories().FirstOrDefault(c => c.Value == s.TrainingCategory);
            // With no matching category FirstOrDefault yields a default element whose Value is
            // null, so CategoryType keeps its earlier value.
            if (category.Value != null) student.CategoryType = category.Key;
        }

        // One SaveChanges at the end writes every group, instructor, link and user change made
        // above.
        db.SaveChanges();
    }
}
