/*
 * Records a driving task session: who ran it, which driver, an optional parent session, timing,
 * result and faults; it carries DrivingExam's members except Rating.
 */
using System;
using System.Collections.Generic;

namespace ReportsWebServer.SharedDTO.Legacy.V1
{
    public class DrivingTask
    {
        public Guid Id { get; set; }

        public string TaskName { get; set; }

        public Guid InstructorId { get; set; }
        
        public Guid DriverId { get; set; }
        
        /// <summary>
        /// Null when the task has no parent session.
        /// </summary>
        public Guid? ParentSessionId { get; set; }
        
        public string Type { get; set; }

        public string Result { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime StopTime { get; set; }
        
        public double DrivingTimeInSec { get; set; }

        public IList<DrivingFaults> DrivingFaults { get; set; }
    }
}
