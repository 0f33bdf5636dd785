/*
 * Stores one question record of an exam, with its text, category, image, ticket and comments, plus
 * the time it was created and a link to a question in the question base.
 */
namespace Dorleria.NetExam.DB.Entities
{
    using System;
    using System.Collections.Generic;

    public class ExamQuestion
    {
        public Guid Id { get; set; }

        public string Text { get; set; }

        public bool IsReadOnly { get; set; }

        public Guid? CategoryId { get; set; }

        public Guid? ImageId { get; set; }

        public string Comments { get; set; }

        public Guid? TicketId { get; set; }

        /// <summary>
        /// OriginalQuestionId below is not nullable, so a new record holds Guid.Empty until it is
        /// set.
        /// </summary>
        public int? OriginalNum { get; set; }

        /// <summary>
        /// Время создания
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Id вопроса в Базе вопросов
        /// </summary>
        public Guid OriginalQuestionId { get; set; }

        public virtual ICollection<ExamStudent> ExamStudents { get; set; }

        /// <summary>
        /// ExamStudents starts as an empty list so that students can be added without a null check.
        /// </summary>
        public ExamQuestion()
        {
            this.ExamStudents = new List<ExamStudent>();
        }
    }
}
