/*
 * Exam-side question holding its text, optional category, image and ticket ids, and a non-nullable
 * OriginalQuestionId with its Question navigation; the constructor sets ExamStudents and
 * ShadowAnswers to empty lists so new instances can be filled without null checks.
 */
using System;
using System.Collections.Generic;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Entities
{
    public  class ExamQuestion:IEntity,IEntity<Guid>
    {
        public ExamQuestion()
        {
            ExamStudents = new List<ExamStudent>();
            ShadowAnswers = new List<ShadowAnswer>();
        }
        
        public Guid Id { get; set; }
        public string Text { get; set; }
        public bool IsReadOnly { get; set; }
        public Guid? CategoryId { get; set; }
        public Guid? ImageId { get; set; }
        public string Comments { get; set; }
        public Guid? TicketId { get; set; }
        public int? OriginalNum { get; set; }
        public DateTime CreationTime { get; set; }
        /// <summary>
        /// Unlike the nullable id properties above, this one always holds a value.
        /// </summary>
        public Guid OriginalQuestionId { get; set; }

        public virtual  ICollection<ExamStudent> ExamStudents { get; set; }
        public virtual ICollection<ShadowAnswer> ShadowAnswers { get; set; }
        public virtual Ticket Ticket { get; set; }
        public virtual Question OriginalQuestion { get; set; }

    }
}
