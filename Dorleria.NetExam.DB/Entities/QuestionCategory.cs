/*
 * A named, ordered question category of one test type; its images and questions are virtual
 * collections that Entity Framework can load lazily.
 */
namespace Dorleria.NetExam.DB.Entities
{
    using System;
    using System.Collections.Generic;

    public class QuestionCategory
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Ordinal { get; set; }
        public Guid TestTypeId { get; set; }
        public virtual TestType TestType { get; set; }
        public virtual ICollection<Image> Images { get; set; }
        public virtual ICollection<Question> Questions { get; set; }
    }
}
