/*
 * Holds an answer option of a question, numbered by OrdinalNumber, with IsCorrect marking a right
 * option and QuestionId linking it to its Question.
 */
using System;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Entities
{
    public class Answer : IEntity, IEntity<Guid>
    {
        public Guid Id { get; set; }
        public Guid QuestionId { get; set; }
        public int OrdinalNumber { get; set; }
        public string Text { get; set; }
        public bool IsCorrect { get; set; }

        public virtual Question Question { get; set; }
    }
}
