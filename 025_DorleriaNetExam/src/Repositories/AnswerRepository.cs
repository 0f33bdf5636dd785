/*
 * Answer repository that adds nothing to RepositoryBase; it only passes the unit of work through.
 */
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Repositories
{
    public class AnswerRepository : RepositoryBase<Answer>
    {
        public AnswerRepository(IUnitOfWork context) : base(context) { }
    }
}
