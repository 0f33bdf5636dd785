/*
 * One test outcome of a student: the exam and testing number, test type, student category, date,
 * and optionally the ticket used.
 */
namespace Dorleria.NetExam.DB.Entities
{
    using System;

    public class TestResult
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Nullable, so a result may exist without a ticket, and Ticket is then null.
        /// </summary>
        public Guid? TicketId { get; set; }
        public Guid StudentId { get; set; }
        public Guid TestTypeId { get; set; }
        /// <summary>
        /// An int, matching the int key of StudentCategory.
        /// </summary>
        public int StudentCategoryId { get; set; }
        public Guid ExamId { get; set; }
        public int TestingNum { get; set; }
        public DateTime TestDt { get; set; }
        public virtual Ticket Ticket { get; set; }
        public virtual TestType TestType { get; set; }
        public virtual Student Student { get; set; }
        public virtual StudentCategory Category { get; set; }
        public virtual Exam Exam { get; set; }
    }
}
