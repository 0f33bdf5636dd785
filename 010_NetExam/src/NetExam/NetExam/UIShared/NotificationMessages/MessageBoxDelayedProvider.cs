/*
 * Handles received notifications by showing each MessageBoxDelayedMessage in an OK message window,
 * then passing every message, of any type, on to the base provider.
 */
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Notifications;
using Dorleria.NetExam.Common;

namespace Dorleria.NetExam.Forms
{
    internal class MessageBoxDelayedProvider : DelayedDeliveryProvider
    {
        protected override void OnMessageRecieved(NotificationMessage message)
        {
            message.IfIsOfType<MessageBoxDelayedMessage>(x => MsgWindow.Show(x.Text, x.Title, MsgWindowType.OK));
            base.OnMessageRecieved(message);
        }
    }
}
