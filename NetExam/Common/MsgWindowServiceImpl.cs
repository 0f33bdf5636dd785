/*
 * Shows message windows. The Progress type instead opens a non-modal progress window kept in a
 * field, which Close shuts and clears. Through this service, no more than one progress window is
 * open at a time.
 */
using System.Windows;

namespace Dorleria.NetExam.Common
{
    public class MsgWindowServiceImpl : IMsgWindowService
    {
        private MsgWindow _progress;

        public bool? Show(string msg, string title = "", MsgWindowType type = MsgWindowType.Informaton)
            => type == MsgWindowType.Progress ? ShowProgress(msg) : MsgWindow.Show(msg, title, type);

        public bool? Show(object owner, string msg, string title = "", MsgWindowType type = MsgWindowType.Informaton)
            => type == MsgWindowType.Progress ? ShowProgress(msg) : MsgWindow.Show(owner as Window, msg, title, type);

        public void Close()
        {
            ((Window)_progress)?.Close();
            _progress = null;
        }

        private bool? ShowProgress(string msg)
        {
            // Closes any earlier progress window before opening a new one.
            Close();
            _progress = MsgWindow.ShowProgress(msg);
            _progress.Show();
            // A progress window gives no answer, so callers get null.
            return null;
        }
    }
}
