// Stand-in for Catel.Core 4 (not served): LogListenerBase.
using System;

namespace Catel.Logging
{
    public abstract class LogListenerBase : ILogListener
    {
        private readonly bool _ignoreCatelLogging;

        protected LogListenerBase(bool ignoreCatelLogging = false) => _ignoreCatelLogging = ignoreCatelLogging;

        /// <summary>
        /// This stub passes every level on, unlike Catel, whose listeners can turn each level off
        /// (IsDebugEnabled and the like).
        /// </summary>
        public void Write(ILog log, string message, LogEvent logEvent, object extraData, DateTime time)
        {
            if (_ignoreCatelLogging && (log.TargetType.Namespace ?? "").StartsWith("Catel")) return;
            switch (logEvent)
            {
                case LogEvent.Debug: Debug(log, message, extraData, time); break;
                case LogEvent.Info: Info(log, message, extraData, time); break;
                case LogEvent.Warning: Warning(log, message, extraData, time); break;
                default: Error(log, message, extraData, time); break;
            }
        }

        protected virtual void Debug(ILog log, string message, object extraData, DateTime time) { }
        protected virtual void Info(ILog log, string message, object extraData, DateTime time) { }
        protected virtual void Warning(ILog log, string message, object extraData, DateTime time) { }
        protected virtual void Error(ILog log, string message, object extraData, DateTime time) { }
    }
}
