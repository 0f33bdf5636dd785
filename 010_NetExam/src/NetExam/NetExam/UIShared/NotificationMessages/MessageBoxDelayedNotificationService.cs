/*
 * Gives shared access to message-box notifications. PushMessage builds a MessageBoxDelayedMessage
 * and hands it to the default NotificationService for MessageBoxDelayedProvider, while
 * ShowMessages reads or sets that provider's ShowNotifications flag.
 */
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Localization;
using Dorleria.Toolkit.Notifications;

namespace Dorleria.NetExam.Forms
{
    internal static class MessageBoxDelayedNotificationService
    {
        public static NotificationService Instance => NotificationService<MessageBoxDelayedProvider>.Default;

        internal static void PushMessage(LocalizableString title, LocalizableString text)
        {
            // No parameters are passed, so the text is used unformatted even if it contains
            // braces.
            var notificationMessage = MessageBoxDelayedMessage.Create(title, text);
            Instance.PushMessage(notificationMessage);
        }

        public static bool ShowMessages
        {
            get
            {
                // The `as` cast yields null when the provider is another type, and false is the
                // fallback supplied for that case.
                return (Instance.Provider as MessageBoxDelayedProvider).Return(provider => provider.ShowNotifications, false);
            }
            set
            {
                (Instance.Provider as MessageBoxDelayedProvider).Do(provider =>
                {
                    provider.ShowNotifications = value;
                });
            }
        }
    }
}
