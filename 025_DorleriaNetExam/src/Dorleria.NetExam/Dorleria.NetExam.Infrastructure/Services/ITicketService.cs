/*
 * Extends IService over Ticket with instructor-scoped queries, a delete variant, ticket generation
 * and active-ticket lookups by test kind.
 */
using System;
using System.Linq;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Services
{
    public interface ITicketService : IService<Ticket>
    {
        /// <summary>
        /// IQueryable lets callers add filters before the query runs.
        /// </summary>
        IQueryable<Ticket> SelectByInstructorId(Guid instructorId);
        bool ExistsByInstructorIdAndNameAndCategoryId(Guid instructorId, string name, Guid categoryId);
        IQueryable<Ticket> SelectByInstructorIdAndTicketNameAndCategoryId(Guid instructorId, string name, Guid categoryId);
        void DeleteSafe(Ticket ticket);
        /// <summary>
        /// shuffle defaults to true, and the category is an int here rather than a Guid.
        /// </summary>
        Ticket GenerateNewTicket(int ticketCategory, bool shuffle = true);
        Ticket Upsert(Ticket ticket);
        IQueryable<Ticket> GetActiveTicketsByTestKind(int testKind);
        IQueryable<Ticket> GetActiveTicketsByInspectorAndTestKind(Instructor instructor, int testKind);
    }
}
