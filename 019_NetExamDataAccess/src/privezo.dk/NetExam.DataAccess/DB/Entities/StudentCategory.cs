/*
 * Plain entity with an int key, an ordinal, a short name and a ticket category Guid.
 */
using System;

namespace NetExam.DataAccess.DB.Entities  
{
    public class StudentCategory 
    {
        public int Id { get; set; }

        public int Ordinal { get; set; }
        public string Name { get; set; }
        public Guid TicketCategoryId { get; set; }
    }
}
