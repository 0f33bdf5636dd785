/*
 * Ticket category with an optional OrdinalNum and an archive flag, linking Tickets, Groups and
 * ExamQuestions; the constructor, placed after the properties, fills all three collections with
 * empty lists. GroupService.GetGroupsByInstructor uses OrdinalNum as its first sort key.
 */
using System;
using System.Collections.Generic;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Entities
{
    public class TicketCategory : IEntity, IEntity<Guid>
    {
        public  Guid Id { get; set; }
        public string Name { get; set; }
        public int? OrdinalNum { get; set; }
        public bool IsArchive { get; set; }

        public virtual ICollection<Ticket> Tickets { get; set; }
        public virtual ICollection<Group> Groups { get; set; }
        public virtual ICollection<ExamQuestion> ExamQuestions { get; set; }

        public TicketCategory()
        {
            Tickets = new List<Ticket>();
            Groups = new List<Group>();
            ExamQuestions = new List<ExamQuestion>();
        }
    }
}
