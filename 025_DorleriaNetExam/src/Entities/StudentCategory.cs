/*
 * Entity for a student category with an integer key, an ordinal and a name, linked to a ticket
 * category by Guid.
 */
using Dorleria.NetExam.Infrastructure.Common;
using System;

namespace Dorleria.NetExam.Infrastructure.Entities
{
    public class StudentCategory : IEntity<Int32>
    {
        public Int32 Id { get; set; }
        public Int32 Ordinal { get; set; }
        public String Name { get; set; }
        public Guid TicketCategoryId { get; set; }

        public virtual TicketCategory TicketCategory { get; set; }
    }
}
