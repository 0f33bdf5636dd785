/*
 * StudentToExam's ids kept without any navigation properties.
 */
namespace Dorleria.NetExam.DB.Entities
{
    using System;

    public class StudentToExamArchive
    {
        public Guid Id { get; set; }
        public Guid ExamId { get; set; }
        public Guid StudentId { get; set; }
    }
}
