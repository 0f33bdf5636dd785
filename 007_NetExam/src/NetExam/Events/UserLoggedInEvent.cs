/*
 * Declares a message type that closes CompositEvent over Instructor, adding no members.
 */
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.Toolkit.Patterns.EventAggregator;


namespace NetExam.Events
{
    class UserLoggedInEvent : CompositEvent<Instructor>
    {
    }
}
