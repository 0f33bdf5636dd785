/*
 * Links one student to one exam by their ids, with both ends available as navigation properties.
 */
namespace Dorleria.NetExam.DB.Entities
{
    using System;

    public class StudentToExam
    {
        public Guid Id { get; set; }
        public Guid ExamId { get; set; }
        public Guid StudentId { get; set; }
        public virtual Exam Exam { get; set; }
        public virtual Student Student { get; set; }
    }
}
