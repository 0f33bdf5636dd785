// Stand-in for the maker's Dorleria.Toolkit (not public): DelayedDeliveryProvider.
using System.Collections.Generic;

namespace Dorleria.Toolkit.Notifications
{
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
}
