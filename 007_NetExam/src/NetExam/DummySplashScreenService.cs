/*
 * Stands in for a splash screen without displaying anything. Show, hide and status requests,
 * including notifications, are only written to the trace output. Both notification overloads build
 * a "title: text" message and pass it through AddStatusMessage. IsClosed, SplashImageUri, Close
 * and SetIcon throw NotImplementedException, and nothing in this class assigns Dispatcher, so
 * callers cannot rely on those members.
 */
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Localization;
using Dorleria.Toolkit.Notifications;
using Dorleria.Toolkit.WPF.Splash;
using System;
using System.Diagnostics;
using System.Windows.Threading;

namespace NetExam
{
    /// <summary>
    /// Заглушка сервиса сплэш-экрана. Просто пишет в трейс.
    /// </summary>
    internal class DummySplashScreenService : ISplashScreenService, INotificationTarget
    {
        public void Show()
        {
            Trace.WriteLine("Show splash screen request");
        }

        public void Hide()
        {
            Trace.WriteLine("Hide splash screen request");
        }

        public void AddStatusMessage(string message, params object[] arguments)
        {
            // The message is used as a composite format string, so literal braces in it must be
            // doubled or string.Format throws FormatException.
            Trace.WriteLine(@"Splash screen set message request: " + string.Format(message, arguments));
        }

        public void AddStatusMessage(LocalizableString message, params object[] arguments)
        {
            message.SetFormatArguments(arguments);
            // The arguments are stored on the localizable string itself, which is then rendered
            // with LocalizationService.
            Trace.WriteLine(@"Splash screen set message request: " + message.ToString(LocalizationService));
        }

        public ILocalizationService LocalizationService { get; set; }

        /// <summary>
        /// The title goes through If with a not-blank test before the separator is added; title
        /// "Error" with text "Disk full" gives "Error: Disk full".
        /// </summary>
        public void ShowNotification(string Text, string title = null) =>
            AddStatusMessage(title.If(x => !String.IsNullOrWhiteSpace(x))
                                  .Return(x => x + @": ")
                            + Text);

        /// <summary>
        /// Unlike the string overload, no blank-title test is made here.
        /// </summary>
        public void ShowNotification(LocalizableString Text, LocalizableString title = null) =>
            AddStatusMessage(title.Return(x => x + @": ")
                            + Text);

        public bool IsClosed => throw new NotImplementedException();

        public Dispatcher Dispatcher { get; private set; }

        public Uri SplashImageUri { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public void Close()
        {
            throw new NotImplementedException();
        }

        public void SetIcon(string resourcePath)
        {
            throw new NotImplementedException();
        }
    }
}
