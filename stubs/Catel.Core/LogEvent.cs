// Stand-in for Catel.Core 4 (not served): LogEvent.

namespace Catel.Logging
{
    public enum LogEvent { Debug, Info, Warning, Error }
}
