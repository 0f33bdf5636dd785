/*
 * Archived copy of an exam answer row with plain ids and no navigation properties; it holds a
 * subset of the fields mapped for ExamStudent.
 */
namespace Dorleria.NetExam.DB.Entities
{
    using System;

    public class ExamStudentArchive
    {
        public Guid Id { get; set; }
        public Guid ExamId { get; set; }
        public int TestingNum { get; set; }
        public Guid StudentId { get; set; }
        public Guid QuestionId { get; set; }
        public bool IsBonus { get; set; }
        public bool IsCorrect { get; set; }
        public string AnswerNumber { get; set; }
    }
}
