/*
 * Has the same fields as Answer, but is tied to an ExamQuestion by ExamQuestionId instead of to a
 * Question.
 */
using System;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Entities
{
    public class ShadowAnswer : IEntity, IEntity<Guid>
    {
        public Guid Id { get; set; }
        public Guid ExamQuestionId { get; set; }
        public int OrdinalNumber { get; set; }
        public string Text { get; set; }
        public bool IsCorrect { get; set; }

        public virtual ExamQuestion ExamQuestion { get; set; }
    }
}
