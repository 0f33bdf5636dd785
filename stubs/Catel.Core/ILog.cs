// Stand-in for Catel.Core 4 (not served): ILog.
using System;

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
}
