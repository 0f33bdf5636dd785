// Stand-in for the maker's Dorleria.Toolkit (not public): PerformanceCheck.
using System;
using System.Diagnostics;

namespace Dorleria.Toolkit
{
    /// <summary>Measures the time until Dispose and hands it to the callback (or traces the text it builds).</summary>
    public sealed class PerformanceCheck : IDisposable
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private readonly Action<TimeSpan> _report;

        public PerformanceCheck(Action<TimeSpan> report) => _report = report;

        public PerformanceCheck(Func<TimeSpan, string> message) => _report = elapsed => Trace.WriteLine(message(elapsed));

        public void Dispose()
        {
            if (!_stopwatch.IsRunning) return;
            _stopwatch.Stop();
            _report(_stopwatch.Elapsed);
        }
    }
}
