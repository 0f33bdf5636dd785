/*
 * Declares ticket category lookups: by Guid, by int index, by ticket, and by a student or a
 * student category number. It also declares adding and listing tickets and SaveChanges. Only the
 * index lookup accepts an optional context.
 */
using System;
using System.Collections.Generic;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using RalveVex.SharedDTO.Versioning;

namespace Dorleria.NetExam.Service
{
    public interface ITicketCategoryService
    {
        void AddTicket(Ticket ticket);
        IEnumerable<TicketCategory> GetTicketCategories();
        TicketCategory GetTicketCategoryById(Guid categoryId);
        TicketCategory GetTicketCategoryByIndex(int ticketCategoryNum, INetExamDbContext context = null);
        /// <summary>
        /// Returns Guid?, so callers must handle a null result.
        /// </summary>
        Guid? GetTicketCategoryGuidByStudentCategory(Student student);
        /// <summary>
        /// Returns the whole TicketCategory entity for the ticket, not a Guid.
        /// </summary>
        TicketCategory GetTicketCategoryIdByTicketId(Guid ticketId);
        /// <summary>
        /// Converts a TicketCategories enum value into the int form that GetTicketCategoryByIndex
        /// takes.
        /// </summary>
        int GetTicketCategoryIndex(TicketCategories ticketCategory);
        string GetTicketCategoryNameByStudentCategory(int category);
        IEnumerable<Ticket> GetTickets(Guid ticketCategoryId);
        void SaveChanges();
    }
}
