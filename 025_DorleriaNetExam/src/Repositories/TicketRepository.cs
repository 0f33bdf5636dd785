/*
 * Ticket repository that adds nothing to RepositoryBase and only passes the unit of work through.
 */
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Repositories
{
    public class TicketRepository : RepositoryBase<Ticket>
    {
        public TicketRepository(IUnitOfWork context) : base(context) { }
    }
}
