// Stand-in for Catel.Core's Catel.Logging: loggers that hand each entry to the registered log listeners.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Catel.Logging
{
    public interface ILog
    {
        Type TargetType { get; }
        void Debug(string message);
        void Info(string message);
        void Warning(string message);
        void Error(string message);
    }

    public enum LogEvent { Debug, Info, Warning, Error }

    public interface ILogListener
    {
        void Write(ILog log, string message, LogEvent logEvent, object extraData, DateTime time);
    }

    public abstract class LogListenerBase : ILogListener
    {
        private readonly bool _ignoreCatelLogging;

        protected LogListenerBase(bool ignoreCatelLogging = false) => _ignoreCatelLogging = ignoreCatelLogging;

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

    public static class LogManager
    {
        private static readonly List<ILogListener> s_listeners = new List<ILogListener>();

        public static void AddListener(ILogListener listener)
        {
            lock (s_listeners) s_listeners.Add(listener);
        }

        public static ILog GetLogger(Type type) => new Log(type);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILog GetCurrentClassLogger() => GetLogger(new StackFrame(1, false).GetMethod().DeclaringType);

        private sealed class Log : ILog
        {
            public Log(Type targetType) => TargetType = targetType;

            public Type TargetType { get; }
            public void Debug(string message) => Write(message, LogEvent.Debug);
            public void Info(string message) => Write(message, LogEvent.Info);
            public void Warning(string message) => Write(message, LogEvent.Warning);
            public void Error(string message) => Write(message, LogEvent.Error);

            private void Write(string message, LogEvent logEvent)
            {
                ILogListener[] listeners;
                lock (s_listeners) listeners = s_listeners.ToArray();
                foreach (var listener in listeners) listener.Write(this, message, logEvent, null, DateTime.Now);
            }
        }
    }
}
