/*
 * Builds a notification message that carries a title and text for a message box, filling any
 * placeholders in the text from optional parameters.
 */
using System;
using Dorleria.Toolkit.Localization;
using Dorleria.Toolkit.Notifications;

namespace Dorleria.NetExam.Forms
{
    public class MessageBoxDelayedMessage : NotificationMessage
    {
        public static MessageBoxDelayedMessage Create(LocalizableString title, LocalizableString text, params object[] parameters)
        {
            var textString = (string)text;
            // Formatting runs only when parameters are given. If the text doesn't match them, for
            // example "Saved {1}" with one argument, the FormatException is caught and the raw
            // text is kept.
            if (parameters.Length != 0)
            {
                try
                {
                    textString = string.Format(textString, parameters);
                }
                catch (FormatException)
                {
                }
            }

            return new MessageBoxDelayedMessage
            {
                Text = textString,
                Title = (string)title
            };
        }

        public string Text { get; private set; }
        public string Title { get; private set; }
    }
}
