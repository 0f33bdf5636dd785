/*
 * Service for ExamQuestion entities that implements IExamQuestionsService purely through inherited
 * base behaviour, and is internal to its assembly.
 */
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Services.Impl
{
    internal class ExamQuestionService : ServiceBase<ExamQuestion>, IExamQuestionsService
    {
        public ExamQuestionService(IRepository<ExamQuestion> repository, IUnitOfWork unitOfWork)
            : base(repository, unitOfWork)
        { }
    }
}
