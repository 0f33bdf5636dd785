/*
 * Maps a stored picture as two byte arrays, tied to a question category by the non-nullable
 * categoryId and usable by many questions.
 */
using NetExam.DataAccess.DB.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace NetExam.DataAccess.DB.Entities
{
    public class Image
    {
        public Image()
        {
            this.Questions = new HashSet<Question>();
        }
        
        public System.Guid id { get; set; }
        public byte[] bigImage { get; set; }
        public byte[] smallImage { get; set; }
        public string name { get; set; }
        public System.Guid categoryId { get; set; }
        public bool IsUserOwner { get; set; }
        public virtual QuestionCategory QuestionCategory { get; set; }
        public virtual ICollection<Question> Questions { get; set; }
    }
}
