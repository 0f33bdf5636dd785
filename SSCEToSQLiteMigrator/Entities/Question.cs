/*
 * Holds a question with its text, an optional category, image and ticket, and its answers, and it
 * is reached from exam records through ExamStudents and ExamQuestions.
 */
using System;
using System.Collections.Generic;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Entities
{
    public class Question : IEntity, IEntity<Guid>
    {
        /// <summary>
        /// Filling the three collections with empty lists lets code add to them on a new question
        /// without a null check.
        /// </summary>
        public Question()
        {
            Answers = new List<Answer>();
            ExamStudents = new List<ExamStudent>();
            ExamQuestions = new List<ExamQuestion>();
        }

        public Guid Id { get; set; }
        public string Text { get; set; }
        public bool IsReadOnly { get; set; }
        /// <summary>
        /// CategoryId, ImageId and TicketId are nullable, so a question may lack a category, an
        /// image or a ticket.
        /// </summary>
        public Guid? CategoryId { get; set; }
        public Guid? ImageId { get; set; }
        public string Comments { get; set; }
        public Guid? TicketId { get; set; }
        public int? OriginalNum { get; set; }
        public DateTime? LastEdited { get; set; }
        public DateTime? CreateTime { get; set; }
        public bool IsArchive { get; set; }

        public virtual QuestionCategory QuestionCategory { get; set; }
        public virtual Image Image { get; set; }
        public virtual Ticket Ticket { get; set; }
        public virtual ICollection<Answer> Answers { get; set; }
        public virtual ICollection<ExamStudent> ExamStudents { get; set; }
        public virtual ICollection<ExamQuestion> ExamQuestions { get; set; }
    }
}
