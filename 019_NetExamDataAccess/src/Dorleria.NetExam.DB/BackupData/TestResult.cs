/*
 * Serializable copy of a test result row that ties a student, an exam and a test type together.
 * TicketId may be null.
 */
using System;

namespace Dorleria.NetExam.DB.BackupData
{
    public class TestResult
    {
        public Guid Id { get; set; }
        public Guid? TicketId { get; set; }
        public Guid StudentId { get; set; }
        public Guid TestTypeId { get; set; }
        public int StudentCategoryId { get; set; }
        public Guid ExamId { get; set; }
        public int TestingNum { get; set; }
        public DateTime TestDt { get; set; }
    }
}
