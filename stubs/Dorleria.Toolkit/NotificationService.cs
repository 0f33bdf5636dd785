// Stand-in for the maker's Dorleria.Toolkit (not public): NotificationService.

namespace Dorleria.Toolkit.Notifications
{
    public class NotificationService
    {
        protected NotificationService(DelayedDeliveryProvider provider) => Provider = provider;

        public DelayedDeliveryProvider Provider { get; }

        public void PushMessage(NotificationMessage message) => Provider.Receive(message);
    }
}
