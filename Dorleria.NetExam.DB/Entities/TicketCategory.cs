/*
 * A ticket category with name, description and optional order, linked to groups, student
 * categories and test types.
 */
namespace Dorleria.NetExam.DB.Entities
{
    using System;
    using System.Collections.Generic;

    public class TicketCategory
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Nullable, so a category may have no order number.
        /// </summary>
        public int? OrdinalNum { get; set; }
        public virtual ICollection<Group> Groups { get; set; }
        public virtual ICollection<StudentCategory> StudentCategories { get; set; }
        public virtual ICollection<TestTypesToTicketCategoriesLink> TestTypesToTicketCategoriesLinks { get; set; }
    }
}
