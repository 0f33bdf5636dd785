/*
 * Holds a question category with a name and an integer Ordinal, and its constructor starts
 * Questions as an empty list, so it is not null on a new instance.
 */
using System;
using System.Collections.Generic;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Entities
{
    public class QuestionCategory : IEntity, IEntity<Guid>
    {
        public QuestionCategory()
        {
            Questions = new List<Question>();
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Ordinal { get; set; }

        public virtual ICollection<Question> Questions { get; set; }
    }
}
