/*
 * A student category with an int key and ordinal, tied to one ticket category, and the test
 * results recorded under it.
 */
namespace Dorleria.NetExam.DB.Entities
{
    using System;
    using System.Collections.Generic;

    public class StudentCategory
    {
        public int Id { get; set; }
        public int Ordinal { get; set; }
        public string Name { get; set; }
        public Guid TicketCategoryId { get; set; }
        public virtual TicketCategory TicketCategory { get; set; }
        public virtual ICollection<TestResult> TestResults { get; set; }
    }
}
