// Stand-in for the maker's Dorleria.Toolkit (not public): NotificationService<T>.

namespace Dorleria.Toolkit.Notifications
{
    public class NotificationService<TProvider> : NotificationService where TProvider : DelayedDeliveryProvider, new()
    {
        private NotificationService() : base(new TProvider())
        {
        }

        public static NotificationService Default { get; } = new NotificationService<TProvider>();
    }
}
