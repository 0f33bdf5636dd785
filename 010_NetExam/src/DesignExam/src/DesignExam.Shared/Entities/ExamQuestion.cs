/*
 * Entity for one exam question: its text, optional links to a category, image and ticket, and the
 * answer records students gave to it. The constructor starts ExamStudents as an empty list, so a
 * new question can take answers straight away.
 */
using System;
using System.Collections.Generic;

namespace Dorleria.NetExam.DB.Entities
{
    public class ExamQuestion
    {
        public Guid Id { get; set; }
        public string Text { get; set; }
        public bool IsReadOnly { get; set; }
        public Guid? CategoryId { get; set; }
        public Guid? ImageId { get; set; }
        public string Comments { get; set; }
        public Guid? TicketId { get; set; }
        public int? OriginalNum { get; set; }
        public DateTime CreationTime { get; set; }
        public Guid OriginalQuestionId { get; set; }

        public virtual ICollection<ExamStudent> ExamStudents { get; set; }

        public ExamQuestion()
        {
            ExamStudents = new List<ExamStudent>();
        }
    }
}
