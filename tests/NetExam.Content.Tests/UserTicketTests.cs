/*
 * Saves a user test through UserTicketDbService on the folder's settings, finds it by name and by
 * subsection list, and then removes it. The CollectionChanged handler is attached before any
 * change, so the recorded actions are exactly Add from Save and Remove from Remove.
 */
using System.Collections.Specialized;
using Dorleria.NetExam.Service;
using Xunit;

namespace NetExam.Content.Tests;

/// <summary>The user tests in usertickets.db (UserTicketDbService).</summary>
public sealed class UserTicketTests : IDisposable
{
    private readonly ContentFolder m_folder = new();

    [Fact]
    public void UserTestIsSavedFoundAndRemoved()
    {
        var service = new UserTicketDbService(m_folder.Settings);
        var changes = new List<NotifyCollectionChangedAction>();
        service.CollectionChanged += (_, e) => changes.Add(e.Action);
        var ticket = service.NewUserTicket();
        ticket.Name = "Мой тест";
        ticket.SubsectionIdList = [Guid.NewGuid()];
        ticket.QuestionIdList = [Guid.NewGuid(), Guid.NewGuid()];
        service.Save(ticket);

        Assert.Equal(ticket.QuestionIdList, service.GetTicketByName("Мой тест").QuestionIdList);
        Assert.Equal(ticket.Id, Assert.Single(service.GetTicketsBySubsectionIdList(ticket.SubsectionIdList)).Id);
        // An unknown subsection id matches no test, giving an empty result rather than null.
        Assert.Empty(service.GetTicketsBySubsectionIdList([Guid.NewGuid()]));

        service.Remove(ticket);
        // After Remove, lookup by id returns null.
        Assert.Null(service.GetTicketById(ticket.Id));
        Assert.Equal([NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove], changes);
    }

    public void Dispose() => m_folder.Dispose();
}
