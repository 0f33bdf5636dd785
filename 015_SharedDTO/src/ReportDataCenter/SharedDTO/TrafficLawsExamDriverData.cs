/*
 * A driver's traffic-laws exam result with time, bonus timer, pass flag and rating; the item list
 * is not created here, so it is null until assigned.
 */
using System;
using System.Collections.Generic;

namespace ReportsWebServer.SharedDTO
{
    public class TrafficLawsExamDriverData
    {
        public Guid Id { get; set; }

        public TimeSpan ExamTime { get; set; }

        public bool IsPassed { get; set; }

        public Guid ExamDataId { get; set; }

        public Guid DriverId { get; set; }

        public int Rating { get; set; }

        public TimeSpan BonusTimer { get; set; }

        public IList<TrafficLawsDriverDataItems> TrafficLawsDriverDataItems { get; set; }
    }
}
