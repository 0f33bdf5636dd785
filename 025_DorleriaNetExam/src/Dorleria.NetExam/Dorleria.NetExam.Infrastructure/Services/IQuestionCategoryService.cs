/*
 * Adds to the shared IService contract for question categories a query returning a subject list.
 */
using System.Collections.Generic;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Services
{
    public interface IQuestionCategoryService : IService<QuestionCategory>
    {
        List<QuestionCategory> GetSubjectList();
    }
}
