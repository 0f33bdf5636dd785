/*
 * Maps InstructorTicket to the InstructorTickets table. The configuration, class and table names
 * all differ. Id is the key, and InstructorId, TicketId and TicketCategoryId are all required,
 * with no relationships declared.
 */
using Dorleria.EF.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Shared.Configurations
{
    internal class InstructorsToTicketsLinkConfiguration : EntityTableConfirugation<InstructorTicket>
    {
        public InstructorsToTicketsLinkConfiguration(string schema = "")
            : base("InstructorTickets")
        {
            HasKey(x => x.Id);
            RegisterColumn(x => x.Id, "id").IsRequired();
            RegisterColumn(x => x.InstructorId, "instructorId").IsRequired();
            RegisterColumn(x => x.TicketId, "ticketId").IsRequired();
            RegisterColumn(x => x.TicketCategoryId, "ticketCategoryId").IsRequired();
        }
    }
}
