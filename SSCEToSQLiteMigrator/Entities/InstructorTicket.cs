/*
 * Ties a ticket to an instructor and also records the ticket's category; all three ids are
 * required Guids.
 */
using System;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Entities
{
    public class InstructorTicket : IEntity, IEntity<Guid>
    {
        public Guid Id { get; set; }
        public Guid InstructorId { get; set; }
        public Guid TicketId { get; set; }
        public Guid TicketCategoryId { get; set; }
    }
}
