/*
 * Ticket category repository whose SelectAll hides any category named exactly "DOPOG", so every
 * query started from it leaves that category out.
 */
using System.Linq;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.Toolkit.Annotations;

namespace Dorleria.NetExam.Infrastructure.Repositories
{
    [UsedImplicitly]
    public class TicketCategoryRepository : RepositoryBase<TicketCategory>
    {
        public TicketCategoryRepository(IUnitOfWork context) : base(context) { }
        public override IQueryable<TicketCategory> SelectAll()
        {
            return base.SelectAll()
                .Where(x => x.Name != "DOPOG");
        }
    }
}
