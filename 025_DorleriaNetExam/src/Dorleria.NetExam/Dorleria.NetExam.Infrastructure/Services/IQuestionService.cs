/*
 * Extends IService over Question with an ordinal lookup by ticket, archiving and an upsert.
 */
using System;
using System.Collections.Generic;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Services
{
    public interface IQuestionService : IService<Question>
    {
        List<int> GetOrdinalsByTicketId(Guid ticketId);
        void ArchiveQuestion(Question curQuestion);
        bool MustBeArchived(Guid questionId);
        /// <summary>
        /// Callers that omit saveAutomatically get the default of true.
        /// </summary>
        void Upsert(Question qsn, bool saveAutomatically = true);
    }
}
