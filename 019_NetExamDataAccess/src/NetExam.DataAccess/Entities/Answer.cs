/*
 * Stores one answer option of a question, with its position in OrdinalNumber and an IsCorrect
 * flag.
 */
namespace Dorleria.NetExam.DB.Entities
{
    using System;

    public class Answer
    {
        public Guid QuestionId { get; set; }

        public int OrdinalNumber { get; set; }

        public string Text { get; set; }

        public bool IsCorrect { get; set; }

        public Guid Id { get; set; }

        public virtual Question Question { get; set; }
    }
}
