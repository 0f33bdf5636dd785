/*
 * Maps a question record with text, a read-only flag, optional ticket, category and image ids, and
 * a required OriginalQuestionId; ExamStudent rows can refer to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace NetExam.DataAccess.DB.Entities
{
    public class ExamQuestion
    {
        /// <summary>
        /// Starts ExamStudents empty, so it is not null on a new instance.
        /// </summary>
        public ExamQuestion()
        {
            this.ExamStudents = new HashSet<ExamStudent>();
        }

        public System.Guid id { get; set; }
        public Nullable<System.Guid> Ticket_id { get; set; }
        public Nullable<int> OriginalNum { get; set; }
        public string Text { get; set; }
        public bool IsReadOnly { get; set; }
        public Nullable<System.Guid> CategoryId { get; set; }
        public Nullable<System.Guid> ImageId { get; set; }
        public string Comments { get; set; }
        public System.DateTime CreationTime { get; set; }
        public System.Guid OriginalQuestionId { get; set; }
        public virtual ICollection<ExamStudent> ExamStudents { get; set; }
    }
}
