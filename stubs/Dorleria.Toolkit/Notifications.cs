// Stand-in for Dorleria.Toolkit.Notifications: a notification service per provider type, and the provider that holds
// the messages back until ShowNotifications is turned on, then hands each to OnMessageRecieved in order.
using System.Collections.Generic;

namespace Dorleria.Toolkit.Notifications
{
    public class NotificationMessage
    {
    }

    public class DelayedDeliveryProvider
    {
        private readonly Queue<NotificationMessage> _pending = new Queue<NotificationMessage>();
        private bool _showNotifications;

        public bool ShowNotifications
        {
            get => _showNotifications;
            set { _showNotifications = value; Deliver(); }
        }

        internal void Receive(NotificationMessage message)
        {
            lock (_pending) _pending.Enqueue(message);
            Deliver();
        }

        /// <summary>Called for each message when it is delivered.</summary>
        protected virtual void OnMessageRecieved(NotificationMessage message)
        {
        }

        private void Deliver()
        {
            while (_showNotifications)
            {
                NotificationMessage message;
                lock (_pending)
                {
                    if (_pending.Count == 0) return;
                    message = _pending.Dequeue();
                }
                OnMessageRecieved(message);
            }
        }
    }

    public class NotificationService
    {
        protected NotificationService(DelayedDeliveryProvider provider) => Provider = provider;

        public DelayedDeliveryProvider Provider { get; }

        public void PushMessage(NotificationMessage message) => Provider.Receive(message);
    }

    public class NotificationService<TProvider> : NotificationService where TProvider : DelayedDeliveryProvider, new()
    {
        private NotificationService() : base(new TProvider())
        {
        }

        public static NotificationService Default { get; } = new NotificationService<TProvider>();
    }
}
