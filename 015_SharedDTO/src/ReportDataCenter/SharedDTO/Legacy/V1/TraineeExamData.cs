/*
 * One trainee's result for an exam: duration, pass flag, links to the exam and trainee by id, and
 * per-question items.
 */
using System;
using System.Collections.Generic;

namespace ReportsWebServer.SharedDTO.Legacy.V1
{
    public class TraineeExamData
    {
        public Guid Id { get; set; }

        public TimeSpan ExamTime { get; set; }

        public bool IsPassed { get; set; }

        public Guid ExamDataId { get; set; }

        public Guid TraineeId { get; set; }

        public IList<TraineeExamDataItems> TraineeExamDataItems { get; set; }
    }
}
