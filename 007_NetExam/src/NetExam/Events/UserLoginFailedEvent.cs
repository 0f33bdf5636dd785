/*
 * Declares a message type that closes CompositEvent over string, adding no members.
 */
using Dorleria.Toolkit.Patterns.EventAggregator;


namespace NetExam.Events
{
    class UserLoginFailedEvent : CompositEvent<string>
    { }
}
