// Stand-in for Catel.Core 4 (not served): LogManager.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Catel.Logging
{
    public static class LogManager
    {
        private static readonly List<ILogListener> s_listeners = new List<ILogListener>();

        public static void AddListener(ILogListener listener)
        {
            lock (s_listeners) s_listeners.Add(listener);
        }

        /// <summary>
        /// This stub creates a new logger on each call, while Catel keeps one logger per type.
        /// </summary>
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
