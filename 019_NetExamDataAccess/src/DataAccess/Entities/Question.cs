/*
 * Stores a question in the question base: its text, category, image, ticket, answers, archive flag
 * and last edit time, plus LinkToId with a ReferenceQuestion navigation and a LinkQuestions
 * collection. There is no constructor, so every collection is null on a new instance until it is
 * assigned or loaded.
 */
namespace Dorleria.NetExam.DB.Entities
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations.Schema;

    public class Question
    {
        #region Public Properties

        public Guid Id { get; set; }

        public string Text { get; set; }

        public bool IsReadOnly { get; set; }

        public Guid? CategoryId { get; set; }

        public Guid? ImageId { get; set; }

        public string Comments { get; set; }

        public Guid? TicketId { get; set; }

        public int? OriginalNum { get; set; }

        public DateTime? LastEdited { get; set; }

        public bool IsArchive { get; set; }

        public Guid? LinkToId { get; set; }

        /// <summary>
        /// NotMapped keeps PrivateId out of the database, so it lives only in memory and is lost
        /// when the question is read back.
        /// </summary>
        [NotMapped]
        public Guid PrivateId { get; set; }

        public virtual ICollection<Answer> Answers { get; set; }

        public virtual ICollection<ExamStudent> ExamStudents { get; set; }

        public virtual ICollection<Question> LinkQuestions { get; set; }

        public virtual Image Image { get; set; }

        public virtual QuestionCategory QuestionCategory { get; set; }

        public virtual Ticket Ticket { get; set; }

        public virtual Question ReferenceQuestion { get; set; }

        #endregion
    }
}
