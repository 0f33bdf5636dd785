/*
 * Holds a student group with its creation time, an optional FromDate to ToDate range, an optional
 * TicketCategory reached through the nullable TicketCategoriesId, and an IsArchive flag.
 */
using System;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Entities
{
    public class Group : IEntity, IEntity<Guid>
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public Guid? TicketCategoriesId { get; set; }
        public bool IsArchive { get; set; }

        public virtual TicketCategory TicketCategory { get; set; }
    }
}
