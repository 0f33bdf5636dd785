/*
 * Forwards Catel log messages into NLog. Each overridden level handler looks up an NLog logger
 * named after the logging type's ToString() value and writes the message, prefixed with "CATEL ",
 * at the matching NLog level. The extra data and timestamp that Catel passes are not forwarded, so
 * NLog records its own time for each entry.
 */
using System;
using Catel.Logging;
using NLog;
using LogManager = NLog.LogManager;

namespace Dorleria.NetExam
{
    public class NLogCatelListener : LogListenerBase
    {
        #region Constructors

        public NLogCatelListener() : base(false) { }

        #endregion

        #region Methods

        [Obsolete("Please use `Overload with logData parameter` instead. Will be treated as an error from version 5.0.0. Will be removed in version 6.0.0.")]
        protected override void Debug(ILog log, string message, object extraData, DateTime time)
        {
            LogManager.GetLogger(log.TargetType.ToString()).Debug("CATEL " + message);
        }

        [Obsolete("Please use `Overload with logData parameter` instead. Will be treated as an error from version 5.0.0. Will be removed in version 6.0.0.")]
        protected override void Info(ILog log, string message, object extraData, DateTime time)
        {
            LogManager.GetLogger(log.TargetType.ToString()).Info("CATEL " + message);
        }

        [Obsolete("Please use `Overload with logData parameter` instead. Will be treated as an error from version 5.0.0. Will be removed in version 6.0.0.")]
        protected override void Warning(ILog log, string message, object extraData, DateTime time)
        {
            // Catel's Warning level maps onto NLog's Warn method, the closest level NLog offers by
            // name.
            LogManager.GetLogger(log.TargetType.ToString()).Warn("CATEL " + message);
        }

        [Obsolete("Please use `Overload with logData parameter` instead. Will be treated as an error from version 5.0.0. Will be removed in version 6.0.0.")]
        protected override void Error(ILog log, string message, object extraData, DateTime time)
        {
            LogManager.GetLogger(log.TargetType.ToString()).Error("CATEL " + message);
        }

        #endregion
    }
}
