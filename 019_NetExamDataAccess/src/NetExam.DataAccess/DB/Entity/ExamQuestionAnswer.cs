/*
 * Maps an answer option of an exam question; it has no navigation property, so it is joined to its
 * question only through ExamQuestionId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace NetExam.DataAccess.DB.Entities
{
    public class ExamQuestionAnswer
    {
        public System.Guid id { get; set; }
        public System.Guid ExamQuestionId { get; set; }
        public int ordinalNumber { get; set; }
        public string text { get; set; }
        public bool isCorrect { get; set; }
    }
}
