/*
 * Repository for ExamStudent entities; all behaviour comes from RepositoryBase, which receives the
 * unit of work as its context.
 */
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Repositories
{
    public class ExamStudentRepository : RepositoryBase<ExamStudent>
    {
        public ExamStudentRepository(IUnitOfWork context)
            : base(context)
        { }
    }
}
