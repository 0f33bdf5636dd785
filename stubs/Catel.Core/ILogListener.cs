// Stand-in for Catel.Core 4 (not served): ILogListener.
using System;

namespace Catel.Logging
{
    public interface ILogListener
    {
        void Write(ILog log, string message, LogEvent logEvent, object extraData, DateTime time);
    }
}
