/*
 * Maps one answer option of a question, with its position, text and correctness, linked to its
 * question by questionId.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;

namespace NetExam.DataAccess.DB.Entities
{
    public class Answer
    {
        public System.Guid questionId { get; set; }
        public int ordinalNumber { get; set; }
        public string text { get; set; }
        public bool isCorrect { get; set; }
        public virtual Question Question { get; set; }
        public System.Guid id { get; set; }
        /// <summary>
        /// Not stored in the database; always reports Unchanged, whatever the context tracks.
        /// </summary>
        [NotMapped]
        public EntityState EntityState { get { return EntityState.Unchanged; } }
    }
}
