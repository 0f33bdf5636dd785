/*
 * Holds an image as two byte arrays (BigImage and SmallImage), with a name, a required category id
 * and an IsUserOwner flag.
 */
using System;
using System.Collections.Generic;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Entities
{
    public class Image : IEntity, IEntity<Guid>
    {
        public Image()
        {
            // Starting with an empty list keeps Questions non-null on a new image.
            Questions = new List<Question>();
        }

        public Guid Id { get; set; }
        public byte[] BigImage { get; set; }
        public byte[] SmallImage { get; set; }
        public string Name { get; set; }
        public Guid CategoryId { get; set; }
        public bool IsUserOwner { get; set; }

        public virtual ICollection<Question> Questions { get; set; }
    }
}
