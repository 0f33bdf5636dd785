/*
 * Links an exam, a student and a question, and records the given AnswerNumber as text, whether it
 * was correct, a bonus flag and a TestingNum.
 */
using System;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Entities
{
    public class ExamStudent : IEntity, IEntity<Guid>
    {
        public Guid Id { get; set; }
        public Guid ExamId { get; set; }
        public int TestingNum { get; set; }
        public Guid StudentId { get; set; }
        public Guid QuestionId { get; set; }
        public bool IsBonus { get; set; }
        public string AnswerNumber { get; set; }
        public bool IsCorrect { get; set; }
        /// <summary>
        /// Only ExamQuestionId is nullable, so the link to an ExamQuestion is optional while the
        /// exam, student and question ids are not.
        /// </summary>
        public Guid? ExamQuestionId { get; set; }

        public virtual Exam Exam { get; set; }
        public virtual Student Student { get; set; }
        public virtual Question Question { get; set; }
        public virtual ExamQuestion ExamQuestion { get; set; }
    }
}
