/*
 * Serializable copy of a row linking an exam, a student and a question, with correctness and
 * answer fields. It is copied to and from the entity by property name.
 */
using System;

namespace Dorleria.NetExam.DB.BackupData
{
    public class ExamStudent
    {
        public Guid Id { get; set; }
        public Guid ExamId { get; set; }
        public int TestingNum { get; set; }
        public Guid StudentId { get; set; }
        public Guid QuestionId { get; set; }
        public bool IsBonus { get; set; }
        public bool IsCorrect { get; set; }
        public string AnswerNumber { get; set; }
        public Guid? ExamQuestionId { get; set; }
        public int AcceptedErrorsCount { get; set; }
    }
}
