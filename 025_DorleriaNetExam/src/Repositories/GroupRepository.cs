/*
 * Repository for Group entities that adds nothing to RepositoryBase beyond passing the unit of
 * work on.
 */
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Repositories
{
    public class GroupRepository : RepositoryBase<Group>
    {
        public GroupRepository(IUnitOfWork context)
            : base(context)
        { }
    }
}
