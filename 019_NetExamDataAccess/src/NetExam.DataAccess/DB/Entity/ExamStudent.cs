/*
 * Maps one question given to one student in an exam, with testing_num, bonus and correctness
 * flags, and the chosen answer numbers stored as text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace NetExam.DataAccess.DB.Entities
{
    public class ExamStudent
    {
        public System.Guid id { get; set; }
        public System.Guid exam_id { get; set; }
        public int testing_num { get; set; }
        public System.Guid student_id { get; set; }
        public System.Guid question_id { get; set; }
        public bool isBonus { get; set; }
        public bool isCorrect { get; set; }
        //Номера ответов в заполненном состоянии для конкретного студента в конкретном тестировании
        public string answerNumber { get; set; }
        //Тип БД откуда взялся вопрос
        public string catalog_source { get; set; }
        /// <summary>
        /// Optional alongside the required question_id, so a row can also point to an ExamQuestion;
        /// when it is null, the ExamQuestion navigation stays empty.
        /// </summary>
        public Nullable<System.Guid> ExamQuestionId { get; set; } 
        public virtual Exam Exam { get; set; }
        public virtual ExamQuestion ExamQuestion { get; set; }
        public virtual Question Question { get; set; }
        public virtual Student Student { get; set; }
    }
}
