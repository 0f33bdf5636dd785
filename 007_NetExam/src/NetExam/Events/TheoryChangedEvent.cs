/*
 * Declares a payload-less message type deriving from Notification, adding no members.
 */
using Dorleria.Toolkit.Patterns.EventAggregator;


namespace NetExam.Events
{
    class TheoryChangedEvent : Notification
    {
    }
}
