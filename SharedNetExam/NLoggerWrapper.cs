using System;
using NLog;

namespace SharedNetExam
{
    /// <summary>The program's log (NLog) for code that keeps no logger of its own.</summary>
    public static class NLoggerWrapper
    {
        private static readonly Logger s_logger = LogManager.GetLogger("NetExam");

        public static void Warning(string message) => s_logger.Warn(message);

        public static void Exception(Exception exception) => s_logger.Error(exception);
    }
}
