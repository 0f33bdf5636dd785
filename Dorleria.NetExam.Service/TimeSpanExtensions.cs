using System;

namespace Dorleria.NetExam.Service
{
    public static class TimeSpanExtensions
    {
        /// <summary>Rounds to whole seconds (as the older ExamService did for the archive's times).</summary>
        public static TimeSpan RoundTimeSpan(this TimeSpan t) =>
            new TimeSpan((long)Math.Round(1.0 * t.Ticks / TimeSpan.TicksPerSecond) * TimeSpan.TicksPerSecond);

        public static TimeSpan? RoundTimeSpan(this TimeSpan? t) => (t ?? new TimeSpan()).RoundTimeSpan();
    }
}
