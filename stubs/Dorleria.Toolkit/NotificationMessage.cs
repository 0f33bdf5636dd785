// Stand-in for the maker's Dorleria.Toolkit (not public): NotificationMessage.

namespace Dorleria.Toolkit.Notifications
{
    public class NotificationMessage
    {
    }
}
