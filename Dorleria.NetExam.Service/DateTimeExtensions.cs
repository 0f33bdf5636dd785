/*
 * Bounds of the calendar day of a DateTime: its midnight, and the last tick before the following
 * midnight, for inclusive ranges.
 */
using System;

namespace Dorleria.NetExam.Service
{
    public static class DateTimeExtensions
    {
        public static DateTime StartOfTheDay(this DateTime d) => d.Date;

        public static DateTime EndOfTheDay(this DateTime d) => d.Date.AddDays(1).AddTicks(-1);
    }
}
