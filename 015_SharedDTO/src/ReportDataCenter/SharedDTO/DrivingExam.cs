/*
 * Records one driving exam session with its timing, result and rating, and lists each fault scored
 * during it as a DrivingFaults entry.
 */
using System;
using System.Collections.Generic;

namespace ReportsWebServer.SharedDTO
{
    public class DrivingFaults
    {
        public string FaultType { get; set; }

        public DateTime FaultTime { get; set; }

        public float FaultWeight { get; set; }

        public float PenaltyInRoubles { get; set; }
    }

    public class DrivingExam
    {
        public Guid Id { get; set; }

        public string TaskName { get; set; }
        
        public Guid InstructorId { get; set; }

        public Guid DriverId { get; set; }

        /// <summary>
        /// Nullable, so a session can stand alone without a parent session.
        /// </summary>
        public Guid? ParentSessionId { get; set; }

        public string Type { get; set; }

        public string Result { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime StopTime { get; set; }

        /// <summary>
        /// Stored beside StartTime and StopTime rather than computed from them here.
        /// </summary>
        public double DrivingTimeInSec { get; set; }

        public IList<DrivingFaults> DrivingFaults { get; set; }

        public int Rating { get; set; }
    }
}
